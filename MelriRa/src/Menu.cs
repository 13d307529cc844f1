/*
 * Builds the localized navigation menu for the logged-in user as one flat array of MenuItem
 * entries. Top-level entries carry fixed ids 1 to 6 and parentId -1; every child points at its
 * parent through parentId and takes a running id from a counter starting at 7, so the tree is
 * recovered by matching parentId to id. Each label and description is looked up by number for the
 * given language. Configuration flags decide which entries are marked visible, not which are
 * created.
 */
using System;
using System.Collections.Generic;
using System.Web;
using SelvaLix.Impl;

/// <summary>
/// Filled completely in the constructor; the resulting array is exposed as a public field, so
/// callers can read or replace it directly.
/// </summary>
public class ASMenu
{
    /// <summary>
    /// Order follows the constructor's listing: each top-level entry comes right before its
    /// children, so a parent always precedes the children that refer to it.
    /// </summary>
    public MenuItem[] menu;
    int id = 0;

    /// <summary>
    /// The user must be non-null, because its User object is read for the demo-hosting check and
    /// for the user-settings link.
    /// </summary>
    public ASMenu(string language, SelvaLix.Domain.BObjects.UserBO user)
    {
        // Post-incremented once per child, so the first child gets 7. Worked count: 12 Reports
        // children take 7 to 18, 6 Manage children take 19 to 24, 5 Tools children take 25 to 29
        // and 13 Settings children take 30 to 42, giving 42 entries in all.
        int iId = 7;
        // Entries switched off by configuration are still created and still use up an id, so child
        // ids stay the same in every configuration. License-file entries are hidden under IsMME
        // and Users is hidden for a demo hosting user. The email-template entry shows only for
        // hosting with a non-empty configurator URL and no basic license. Top-level entries have
        // empty URLs and only group children; the user-settings link carries the user's idUser in
        // its query string.
        menu = new MenuItem[]{
            new MenuItem( 1, -1
				, LanguageCollection.getTextForID(language,615) // Start
				, string.Empty
				, "Start.aspx"),

			new MenuItem( 2, -1
				, LanguageCollection.getTextForID(language,741) // Usage Metrics
                , string.Empty
				, "UsageMetrics.aspx"),

            new MenuItem( 3, -1
				, LanguageCollection.getTextForID(language,33) // Reports
				, ""	
				, ""),  

            new MenuItem( iId++, 3
                , LanguageCollection.getTextForID(language,116) // Swac Info Page
                , LanguageCollection.getTextForID(language,129) 
				, "Report.aspx?openreport=requests"),

            new MenuItem( iId++, 3
                , LanguageCollection.getTextForID(language,217) // License Verification Checks
                , LanguageCollection.getTextForID(language,218) 
				, "Report.aspx?openreport=licverchecks"),

			new MenuItem( iId++, 3
                , LanguageCollection.getTextForID(language,214) // Adress list
                , LanguageCollection.getTextForID(language,215)
				, "Report.aspx?openreport=addresslist"),

			new MenuItem( iId++, 3
                , LanguageCollection.getTextForID(language,76)   // Activations
                , LanguageCollection.getTextForID(language,293)
				, "Report.aspx?openreport=activation"),

            new MenuItem( iId++, 3
                , LanguageCollection.getTextForID(language,292) // Erroneous SWAC Info Pages
                , LanguageCollection.getTextForID(language,182)
				, "Report.aspx?openreport=errrequests"),

            new MenuItem( iId++, 3
                , LanguageCollection.getTextForID(language,180) // Erroneous Activations
                , LanguageCollection.getTextForID(language,294)
				, "Report.aspx?openreport=erractivations"),

			new MenuItem( iId++, 3
                , LanguageCollection.getTextForID(language,137) // Successful SWAC Info Pages
                , LanguageCollection.getTextForID(language,181)
				, "Report.aspx?openreport=succrequests"),

            new MenuItem( iId++, 3
                , LanguageCollection.getTextForID(language,179) // Successfull Activations
                , LanguageCollection.getTextForID(language,295)
				, "Report.aspx?openreport=succactivations"),

            new MenuItem( iId++, 3
                , LanguageCollection.getTextForID(language,288) // Reactivations
                , LanguageCollection.getTextForID(language,289)
				, "Report.aspx?openreport=reactivations"),

			new MenuItem( iId++, 3
                , LanguageCollection.getTextForID(language,286) // Reused Activation Codes
                , LanguageCollection.getTextForID(language,287)
				, "Report.aspx?openreport=reusedactivations"),

			new MenuItem( iId++, 3
                , LanguageCollection.getTextForID(language,128) // Locked Licenses
                , LanguageCollection.getTextForID(language,130)
				, "Report.aspx?openreport=lockedlicences"),

			new MenuItem( iId++, 3
                , LanguageCollection.getTextForID(language,399) // Licensefile statistics
                , LanguageCollection.getTextForID(language,373)
                , "Report.aspx?openreport=licensefiles", !SelvaLix.service.ASConfiguration.IsMME),

			new MenuItem( 4, -1
                , LanguageCollection.getTextForID(language,26) // Manage
                , ""
                , ""),        

            new MenuItem( iId++, 4
                , LanguageCollection.getTextForID(language,116) // Swac Info Pages
				, string.Empty
				, "ManageActivations.aspx?showgrid=requests"),   

            new MenuItem( iId++, 4
                , LanguageCollection.getTextForID(language,76)  // Activations
                , string.Empty
				, "ManageActivations.aspx?showgrid=activations"),

            new MenuItem( iId++, 4
                , LanguageCollection.getTextForID(language,399) // Licensefiles
                , string.Empty
                , "ManageActivations.aspx?showgrid=licencefiles", !SelvaLix.service.ASConfiguration.IsMME),

            new MenuItem( iId++, 4
                , LanguageCollection.getTextForID(language,401) // Customers
                , LanguageCollection.getTextForID(language,404)
				, "ManageCustomers.aspx?Mode=1"),

            new MenuItem( iId++, 4
                , LanguageCollection.getTextForID(language,523) // Resellers
                , LanguageCollection.getTextForID(language,524)
                , "ManageCustomers.aspx?Mode=2"),

            new MenuItem( iId++, 4
                , LanguageCollection.getTextForID(language,221) // Users
                , LanguageCollection.getTextForID(language,267)
                , "ManageUsers.aspx", !SelvaLix.service.ASConfiguration.IsDemoHostingAndUser(user.User)),

            new MenuItem( 5, -1
                , LanguageCollection.getTextForID(language,616) // Tools
                , ""
                , ""),

			new MenuItem( iId++, 5
                , LanguageCollection.getTextForID(language,320) // Create serialnumber
                , LanguageCollection.getTextForID(language,321)
				, "CreateSerialnumber.aspx"),

			new MenuItem( iId++, 5
                , LanguageCollection.getTextForID(language,322) // Create Key for Additional Codes
				, LanguageCollection.getTextForID(language,323)
				, "CreateAdditionalKey.aspx"),
			
			new MenuItem( iId++, 5
                , LanguageCollection.getTextForID(language,276) // Add Key
				, LanguageCollection.getTextForID(language,277)
				, "AddKey.aspx"),	

			new MenuItem( iId++, 5
                , LanguageCollection.getTextForID(language,257) // Add Activation Request
				, LanguageCollection.getTextForID(language,269)
				, "AddActivationRequest.aspx"),

            new MenuItem( iId++, 5
                , LanguageCollection.getTextForID(language,586) // Tamper Detection
                , LanguageCollection.getTextForID(language,587)
                , "TamperDetection.aspx"),

            new MenuItem( 6, -1
                , LanguageCollection.getTextForID(language,28) // Settings
                , ""
                , ""  ),

			new MenuItem( iId++, 6
                , LanguageCollection.getTextForID(language,302) // Logfile
				, LanguageCollection.getTextForID(language,304)
				, "Tools.aspx?action=logfile"),

			new MenuItem( iId++, 6
                , LanguageCollection.getTextForID(language,9)   // Data import
				, LanguageCollection.getTextForID(language,266)
				, "Import.aspx"),

            new MenuItem( iId++, 6 // Restart Service
                , LanguageCollection.getTextForID(language, 298)
                , LanguageCollection.getTextForID(language, 637)
                , "RestartService.aspx"),

			new MenuItem( iId++, 6
                , LanguageCollection.getTextForID(language,649)  // License Shop Article
                , LanguageCollection.getTextForID(language,650)
                , "ShopArticle.aspx"),

            new MenuItem( iId++, 6  //Compnay Config
                , LanguageCollection.getTextForID(language,417)
                , LanguageCollection.getTextForID(language,418)
                , "CompanyInformationView.aspx"),


			new MenuItem( iId++, 6
                , LanguageCollection.getTextForID(language,349) // Email Config
				, LanguageCollection.getTextForID(language,350)
				, "EmailSettings.aspx"),

            new MenuItem( iId++, 6 // Security Config
                , LanguageCollection.getTextForID(language, 390)
                , LanguageCollection.getTextForID(language, 394)
                , "SecuritySettings.aspx"),

            new MenuItem( iId++, 6 // User Settings
                , LanguageCollection.getTextForID(language, 82)
				, LanguageCollection.getTextForID(language,265)
				, "UserSettings.aspx?idUser=" + user.User.idUser.ToString()),

            new MenuItem( iId++, 6 // Password
                , LanguageCollection.getTextForID(language, 22)
				, LanguageCollection.getTextForID(language,636)
				, "ChangePassword.aspx"),

            new MenuItem( iId++, 6 // Display Configuration
                , LanguageCollection.getTextForID(language, 84)
                , LanguageCollection.getTextForID(language, 148)
                , "DisplayFields.aspx"),

            new MenuItem( iId++, 6 // Project Configuration
                , LanguageCollection.getTextForID(language, 544)
                , LanguageCollection.getTextForID(language, 545)
                , "ProjectConfig.aspx"),

            new MenuItem(iId++, 6 // Customize Product List
                , LanguageCollection.getTextForID(language, 3046)
                , LanguageCollection.getTextForID(language, 3047)
                , "ProductUpload.aspx"),

            new MenuItem( iId++, 6
                , LanguageCollection.getTextForID(language, 384) // Customize Email Confirmation Template
                , LanguageCollection.getTextForID(language, 385)
                , SelvaLix.service.ASConfiguration.EmailConfiguratorURL, SelvaLix.service.ASConfiguration.IsHosting && !String.IsNullOrEmpty(SelvaLix.service.ASConfiguration.EmailConfiguratorURL) && !SelvaLix.service.ASConfiguration.BasicLicense)        

            };
    }
}

/// <summary>
/// One node of the menu; it holds no list of children and links to its parent only through
/// parentId.
/// </summary>
public class MenuItem
{
    /// <summary>
    /// Unique within one ASMenu: 1 to 6 for top-level entries, 7 upward for children.
    /// </summary>
    public int id;
	/// <summary>
	/// -1 marks a top-level entry; any other value is the id of the parent entry.
	/// </summary>
	public int parentId;
    public string text;
    /// <summary>
    /// Localized description; empty for top-level entries and for several children.
    /// </summary>
    public string desc;
    /// <summary>
    /// Relative page address, often with a query string, or empty for grouping entries; the
    /// email-template entry takes its address from configuration instead.
    /// </summary>
    public string url;
    /// <summary>
    /// Computed once when the menu is built, so a later configuration change does not alter a menu
    /// that already exists.
    /// </summary>
    public bool visible;

	/// <summary>
	/// Only id is required; the defaults give a visible top-level entry with empty text,
	/// description and URL.
	/// </summary>
	public MenuItem(int id, int parentId = -1, string text = "", string desc = "", string url = "", bool visible = true)
    {
        this.id = id;
        this.parentId = parentId;
        this.text = text;
        this.desc = desc;
        this.url = url;
        this.visible = visible;
    }
}
