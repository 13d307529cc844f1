/*
 * Generates serial numbers for a chosen project and module, then either shows them with a link to
 * the key edit page or writes them to a text file that is sent as a download. On first load,
 * Page_Load fills the labels and the project and module drop-downs and keeps those control objects
 * in a session-held CreateSerialnumberInfo. On postbacks it restores the lists from that object,
 * reruns InitForm and dispatches on the master page's BtnAction. The AjaxPro methods
 * DetermineModules and ModuleChange answer the browser when the project or module changes; they
 * read the same session objects and return '#'-separated field strings. GenerateSerialnumber first
 * runs CheckInput and its Check* helpers, then either hands SerialType 0 projects to KeyGenerator
 * or writes custom keys itself inside one MySQL transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Security.Cryptography;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using log4net;
using System.Reflection;

using SelvaLix.service;

using PelteLinMySQL.NET;
using MySql.Data.MySqlClient;
using MKWeb;
using MelriRa;

/// <summary>
/// The protected control fields below are bound by name to the server controls of the matching
/// markup page. Page_Load prepares the form only when IsUserValid returns true for the session's
/// front-end object; otherwise it redirects to Start.aspx.
/// </summary>
public class CreateSerialnumber : MKWeb.ActivationServerPage
{
    /**
    * CreateSerialnumber is used to create serial numbers, no activation keys nor trial keys.
    * In addition the serial number creation is capable of creating a keylist as a textfile.
    */

    protected Image imgHeader;
    protected Label lblHeader;
    protected Label lblInformation;
    protected Label lblError;
    /// <summary>
    /// Its message is composed in FillLabels from the same "wrong.type" key and text IDs that
    /// CheckInput uses when max tries is not a number.
    /// </summary>
    protected RegularExpressionValidator revMaxTries;
    /// <summary>
    /// Page_Load hides it at the start of every request, and GenerateSerialnumber shows it again
    /// only after keys were created without writing a file.
    /// </summary>
    protected HtmlGenericControl divCreatedKey;
    protected System.Web.UI.WebControls.Label lblInfo;
    /// <summary>
    /// Although it is a hyperlink, its text is the list of generated keys joined by "&lt;br/&gt;",
    /// and its URL opens EditKey.aspx for the activation whose id came back in key.
    /// </summary>
    protected System.Web.UI.WebControls.HyperLink lblKeys;
    protected System.Web.UI.WebControls.Label lblCopyKeyText;
    /// <summary>
    /// Its caption comes from FillLabels, and Page_Load sets it invisible at the start of each
    /// request.
    /// </summary>
    protected System.Web.UI.WebControls.HyperLink hlKeyFile;
    protected System.Web.UI.WebControls.Label lblCreatedKey;
    protected System.Web.UI.WebControls.Label lblSubHeader;
    protected System.Web.UI.WebControls.DropDownList ddlProjects;
    protected System.Web.UI.WebControls.Label lblProjectname;
    protected HtmlGenericControl divModule;
    protected System.Web.UI.WebControls.DropDownList ddlModules;
    protected Label lblModuleID;
    protected Image imgSearch;
    protected Image imgClearCustomer;
    protected TextBox tbCustomer;
    protected TextBox tbCustomernameActTxt;
    protected Label lblCustomer;
    protected HtmlGenericControl divAdditionalDays;
    protected System.Web.UI.WebControls.TextBox tbAdditionalDays;
    protected Label lblAdditionalDays;
    protected HtmlGenericControl divExpiration;
    protected System.Web.UI.WebControls.TextBox tbExpiryDate;
    /// <summary>
    /// Its Format is derived from the logged-in user's date format in InitAjaxCalendar on every
    /// request that passes the user check.
    /// </summary>
    protected AjaxControlToolkit.CalendarExtender ceExpiryDate;
    protected Label lblExpiryDate;
    protected HtmlGenericControl divAmount;
    protected System.Web.UI.WebControls.TextBox tbAmount;
    protected Label lblAmount;
    protected HtmlGenericControl divLicenceInfo;
    protected System.Web.UI.WebControls.TextBox tbLicenceInfo;
    protected System.Web.UI.WebControls.Label lblLicenceInfo;
    protected HtmlGenericControl divExpiresAfterDays;
    protected System.Web.UI.WebControls.TextBox tbExpiresAfterDays;
    protected System.Web.UI.WebControls.Label lblExpiresAfterDays;
    protected HtmlGenericControl divMaxVersion;
    protected System.Web.UI.WebControls.TextBox tbMaxVersion;
    protected System.Web.UI.WebControls.Label lblMaxVersion;
    protected TextBox tbNumberOfSNs;
    protected Label lblNumberOfSNs;
    protected Label lblActivationHeader;
    protected CheckBox chkIsLocked;
    protected System.Web.UI.WebControls.Label lblIsLocked;
    protected System.Web.UI.WebControls.TextBox tbMaxTries;
    protected System.Web.UI.WebControls.Label lblMaxTries;
    protected System.Web.UI.WebControls.TextBox tbExternalGroup;
    protected System.Web.UI.WebControls.Label lblExternalGroup;
    protected System.Web.UI.WebControls.TextBox tbExternalID;
    protected System.Web.UI.WebControls.Label lblExternalID;
    protected Image imgClearReseller;
    protected Image imgSearchReseller;
    protected TextBox tbReseller;
    protected TextBox tbResellerActTxt;
    protected Label lblReseller;
    protected System.Web.UI.WebControls.TextBox tbNotice;
    protected System.Web.UI.WebControls.Label lblNotice;
    protected CheckBox chkKeyDetails;
    protected System.Web.UI.WebControls.Label lblKeyDetails;
    protected System.Web.UI.WebControls.Label lblSave;
    protected System.Web.UI.WebControls.Label lblCreateList;
    protected System.Web.UI.WebControls.Label lblCancel;
    protected System.Web.UI.WebControls.Label lblGenerating;
    protected HiddenField hfRowCount;
    /// <summary>
    /// Holds the customer id chosen through the lookup or passed as the idCustomerInfo query
    /// parameter. GenerateSerialnumber passes it to KeyGenerator, or uses it for the customer
    /// mapping row and the EditKey link.
    /// </summary>
    protected HiddenField hfCustomerResult;
    /// <summary>
    /// Holds the reseller id. Page_Load sets it when Mode is "2", and FillReseller overwrites it
    /// whenever the project XML names a default reseller that can be found.
    /// </summary>
    protected HiddenField hfResellerResult;

    /// <summary>
    /// One static log4net logger for the class, named after the declaring type found through
    /// reflection.
    /// </summary>
    private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Per-session front-end object read from Session["LPWebFrontend"]. It supplies the language
    /// for every text, the logged-in user, the date helpers and the combo-filling helpers.
    /// </summary>
    private MelriRa.LPWebFrontend lpwebfrontend;
    /// <summary>
    /// Session-held holder of the project and module DropDownList objects. Through it, AJAX calls
    /// and later postbacks work on the lists built when the page was first loaded.
    /// </summary>
    private CreateSerialnumberInfo csInfo;

    /// <summary>
    /// Hides the base Master property with a cast to ASMaster so that Theme and BtnAction can be
    /// used. A master page of any other type makes the cast throw InvalidCastException.
    /// </summary>
    new public ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }

    /// <summary>
    /// Called from the browser when the project changes. It needs read-write session access because
    /// it edits the stored drop-downs. The returned '#'-separated parts are, in order: the module
    /// list from LPWebFrontend.DetermineModules, the DisplayAmount part, the additional-days
    /// caption, the allowed entry count, the activation state, SerialType, the default licence
    /// info, ExpiresAfterDay, the default max version, and finally the reseller id and name. Any
    /// exception makes it return an empty string.
    /// </summary>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public string DetermineModules(string project)
    {
        string result = "";

        try
        {
            lpwebfrontend = Session["LPWebFrontend"] as LPWebFrontend;
            csInfo = Session["CreateSerialnumberInfo"] as CreateSerialnumberInfo;

            // Works directly on the session-held module list, so the list cleared and refilled
            // here is the one Page_Load copies back into the page on the next postback.
            ddlModules = csInfo.Modules;
            ddlModules.Items.Clear();

            ddlProjects = csInfo.Projects;
            // Recording the chosen project on the stored list lets the next postback see the
            // selection through csInfo.Projects.
            ddlProjects.SelectedValue = project;


            // prj is dereferenced below without a null check, so an unknown project throws, ends
            // in the catch and returns "".
            WebProject prj = ASConfiguration.Projects.getProjectByIdOrDesc(project);

            result = lpwebfrontend.DetermineModules(prj, ddlModules, null, true, true, false);

            // The amount and activation state are computed for the first module of the refreshed
            // list, or for an empty module ID when the list is empty.
            string modId = ddlModules.Items.Count > 0 ? MelriRa.LPWebFrontend.AcquireModuleID(ddlModules.Items[0].Value) : string.Empty;

            // DisplayAmount itself starts with '#' or is "none#", so this step appends
            // "##<caption>" or "#none#". The client's field positions depend on that shape.
            result = result + "#" + DisplayAmount(project, modId);

            // This follows the same rule as InitForm. When the module's ActivationStateAfterCPon
            // is 10 or more, the caption is text 600; for any other module, or a project without
            // XML, it is text 377.
            if (prj.MainProjectXML != null
              && prj.MainProjectXML[modId].ActivationStateAfterCPon >= 10)
            {
                result = result + "#" + SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 600);
            }
            else
            {
                result = result + "#" + SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 377);
            }

            result = result + "#" + prj.NoOfAllowedEntryOccur.ToString();
            // Left empty when the project has no MainProjectXML, so the number of fields stays the
            // same.
            result = result + "#" + ((prj.MainProjectXML != null) ? prj.MainProjectXML[modId].ActivationStateAfterCPon.ToString() : "");
            result = result + "#" + prj.SerialType.ToString();
            result = result + "#" + prj.DefaultLicenceInfo;
            result = result + "#" + prj.ExpiresAfterDay.ToString();
            result = result + "#" + prj.DefaultMaxVersion;
            // In AJAX mode FillReseller returns either "#id#name" or "##", so the last two fields
            // are present even when the project has no default reseller.
            result += FillReseller(prj, true); 
        }
        catch (Exception e) { log.Error("Error in DetermineModules (Ajax): ", e); result = ""; }

        return result;
    }

    /// <summary>
    /// Called when only the module changes. It records the selection on the stored module list and
    /// returns "&lt;DisplayAmount result&gt;#&lt;additional-days caption&gt;#&lt;activation
    /// state&gt;". For example, a project without XML yields module type 2, giving "#&lt;text
    /// 352&gt;#&lt;text 377&gt;#". Any exception gives "".
    /// </summary>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public string ModuleChange(string project, string module)
    {
        string result = "";
        try
        {
            lpwebfrontend = Session["LPWebFrontend"] as LPWebFrontend;
            csInfo = Session["CreateSerialnumberInfo"] as CreateSerialnumberInfo;

            ddlModules = csInfo.Modules;
            ddlModules.SelectedValue = module;

            // From here on, the module ID extracted by AcquireModuleID is used instead of the raw
            // drop-down value.
            module = MelriRa.LPWebFrontend.AcquireModuleID(module);
            result = DisplayAmount(project, module);

            WebProject prj = ASConfiguration.Projects.getProjectByIdOrDesc(project);
            if (prj.MainProjectXML != null
              && prj.MainProjectXML[module].ActivationStateAfterCPon >= 10)
            {
                result = result + "#" + SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 600);
            }
            else
            {
                result = result + "#" + SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 377);
            }

            result = result + "#" + ((prj.MainProjectXML != null) ? prj.MainProjectXML[module].ActivationStateAfterCPon.ToString() : "");
        }
        catch (Exception e) { log.Error("Error in LPWASCreateSerialnumber.ModuleChange: ", e); result = ""; }

        return result;
    }

    #region AJAX

    /// <summary>
    /// Starts a customer or reseller lookup for the given field. The lookup state is kept in the
    /// session passed along, where GetLookupResult later reads it.
    /// </summary>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public void PrepareLookup(string field)
    {
        clLookup.PrepareLookup(field, string.Empty, string.Empty, string.Empty, Session, 2);
    }

    /// <summary>
    /// Returns what HandleCustomerLookupResult builds from the session for the field. Read-only
    /// session access is enough here because nothing is stored.
    /// </summary>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.Read)]
    public string GetLookupResult(string field)
    {
        return MelriRa.LPWebFrontend.HandleCustomerLookupResult(Session, field);
    }

    #endregion

    /// <summary>
    /// Converts the user's date format into a .NET pattern for the calendar extender: 'D' becomes
    /// 'd', 'Y' becomes 'y' and 'm' becomes 'M', because lowercase m means minutes in .NET. For
    /// example, "DD.mm.YYYY" becomes "dd.MM.yyyy".
    /// </summary>
    private void InitAjaxCalendar()
    {
        ceExpiryDate.Format = lpwebfrontend.userloggedin.User.DateFormat.Replace('D', 'd').Replace('Y', 'y').Replace('m', 'M');
    }

    /// <summary>
    /// Applies the reseller named in the project XML. For AJAX it returns "#id#name" when that
    /// reseller is found by name, and "##" otherwise. For a normal request it writes the id and
    /// company name into hfResellerResult and tbReseller and returns "".
    /// </summary>
    private string FillReseller(WebProject prj, bool ajaxRequest)
    {
        if (prj.MainProjectXML != null
          && !string.IsNullOrEmpty(prj.MainProjectXML.Reseller))
        {
            // The reseller is looked up by the company name configured in the project XML; a null
            // result leaves the form unchanged.
            SelvaLix.Domain.Entities.ASCustomerInfo aSCustomerInfo = SelvaLix.Domain.Services.ASCustomerInfoService.readByName(ASConfiguration.ConnectionString,
              prj.MainProjectXML.Reseller,
              2);
            if (aSCustomerInfo != null)
            {
                if (ajaxRequest)
                {
                    return "#" + aSCustomerInfo.idCustomerInfo.ToString() + "#" + aSCustomerInfo.CompanyName;
                }
                else
                {
                    hfResellerResult.Value = aSCustomerInfo.idCustomerInfo.ToString();
                    tbReseller.Text = aSCustomerInfo.CompanyName;

                    if (!string.IsNullOrEmpty(tbReseller.Text))
                    {
                        imgClearReseller.Style.Remove("visibility");
                        tbResellerActTxt.Style.Add("visibility", "hidden");
                    }
                    else
                    {
                        imgClearReseller.Style.Add("visibility", "hidden");
                        tbResellerActTxt.Style.Remove("visibility");
                    }
                }
            }
        }

        // This block runs whether or not a default reseller was applied, so the clear icon and the
        // placeholder box also match a reseller prefilled earlier. The clear icon shows only when
        // tbReseller has text, and the placeholder shows only when it is empty. The null check
        // skips the block when the control field is not set.
        if (tbReseller != null)
        {
            if (!string.IsNullOrEmpty(tbReseller.Text))
            {
                imgClearReseller.Style.Remove("visibility");
                tbResellerActTxt.Style.Add("visibility", "hidden");
            }
            else
            {
                imgClearReseller.Style.Add("visibility", "hidden");
                tbResellerActTxt.Style.Remove("visibility");
            }
        }

        return ajaxRequest ? "##" : "";
    }

    /// <summary>
    /// Sets every caption, placeholder and validator message from the language collection in the
    /// user's language. Page_Load calls it only on first load and before FillCombos, so InitForm
    /// afterwards overwrites lblAdditionalDays to match the selected module.
    /// </summary>
    private void FillLabels()
    {
        log.Debug("CreaSN: FillLabels");
        //Textboxes
        tbCustomernameActTxt.Attributes["placeholder"] = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 3023);
        tbResellerActTxt.Attributes["placeholder"] = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 3024);
        lblHeader.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
        lblProjectname.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 85);
        lblModuleID.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 46);
        lblAdditionalDays.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 377);
        lblSubHeader.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 320);
        lblInformation.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 321);
        lblSave.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 256);
        lblCancel.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
        lblActivationHeader.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 345);
        lblIsLocked.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 35);
        lblMaxTries.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 36);
        lblExternalGroup.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 87);
        lblExternalID.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 88);
        lblNotice.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 135);
        lblCustomer.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 481);
        lblReseller.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 492);
        // The message is built from the error key, the max-tries caption (text 36) and text 61,
        // the same combination CheckInput uses for a non-numeric max tries value.
        revMaxTries.ErrorMessage = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 36), SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
        lblNumberOfSNs.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 346);
        lblKeyDetails.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 517);
        hlKeyFile.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 519);
        lblGenerating.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 599);
        lblExpiryDate.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 325);
        lblCreateList.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 518);
        lblCreatedKey.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 279);
        lblLicenceInfo.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 643);
        lblExpiresAfterDays.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 644);
        lblMaxVersion.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 645);
        lblCopyKeyText.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 3162);
    }

    /// <summary>
    /// Fills the project list for the logged-in user, then the module list for whichever project
    /// ended up selected, and stores both control objects in csInfo. The order matters because the
    /// module list is built from ddlProjects.SelectedValue. Exceptions are only logged, leaving the
    /// page with whatever lists were filled.
    /// </summary>
    private void FillCombos()
    {
        log.Debug("ManReqs.FillCombos called");

        try
        {
            lpwebfrontend.FillProjectCombo(ddlProjects, false, false, true, false, true, lpwebfrontend.userloggedin);
            csInfo.Projects = ddlProjects;
            if (ddlProjects.Items.Count > 0) lpwebfrontend.FillComboToolTip(ddlProjects);
            lpwebfrontend.FillModuleCombo(ddlModules, ASConfiguration.Projects.getProjectByIdOrDesc(ddlProjects.SelectedValue), true, false);
            csInfo.Modules = ddlModules;
            if (ddlModules.Items.Count > 0) lpwebfrontend.FillComboToolTip(ddlModules);

            // Passing false makes InitForm load max tries from the project, as only happens on
            // first load.
            InitForm(false);
        }
        catch (Exception ex)
        {
            log.Error("Error while filling DropDownLists: ", ex);
        }
    }

    /// <summary>
    /// Shows or hides form rows to match the selected project and module, and sets the amount
    /// caption. pb is true on postbacks; tbMaxTries is reset to the project's NoOfAllowedEntryOccur
    /// only when pb is false, so a value the user typed survives a postback.
    /// </summary>
    private void InitForm(bool pb)
    {
        // With exactly one module there is nothing to choose, so the module row is hidden.
        if (ddlModules.Items.Count == 1)
        {
            divModule.Style.Add(HtmlTextWriterStyle.Display, "none");
        }
        else
        {
            divModule.Style.Add(HtmlTextWriterStyle.Display, "");
        }

        // DisplayAmount gives "none#" when no amount applies and "#<caption>" otherwise. Splitting
        // "#<caption>" on '#' yields an empty first part and the caption at index 1.
        string displayAmount = DisplayAmount(ddlProjects.SelectedValue, LPWebFrontend.AcquireModuleID(ddlModules.SelectedValue));
        if (displayAmount.StartsWith("none"))
        {
            divAmount.Style.Add(HtmlTextWriterStyle.Display, "none");
            lblAmount.Text = "";
        }
        else
        {
            divAmount.Style.Add(HtmlTextWriterStyle.Display, "");
            lblAmount.Text = displayAmount.Split(new char[] { '#' })[1];
        }

        WebProject prj = ASConfiguration.Projects.getProjectByIdOrDesc(ddlProjects.SelectedValue);
        if (prj != null)
        {
            if (!pb)
            {
                tbMaxTries.Text = prj.NoOfAllowedEntryOccur.ToString();
            }

            // Modules with ActivationStateAfterCPon of 10 or more show the expiry date row and
            // caption text 600. All others hide the row and use text 377, matching what the AJAX
            // methods send.
            if (prj.MainProjectXML != null
              && prj.MainProjectXML[LPWebFrontend.AcquireModuleID(ddlModules.SelectedValue)].ActivationStateAfterCPon >= 10)
            {
                divExpiration.Style[HtmlTextWriterStyle.Display] = "inherit";
                lblAdditionalDays.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 600);
            }
            else
            {
                divExpiration.Style[HtmlTextWriterStyle.Display] = "none";
                lblAdditionalDays.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 377);
            }

            // SerialType 0 projects are generated by KeyGenerator and use module, amount and
            // additional days. Any other SerialType takes the custom-key path, so those rows are
            // hidden, even with several modules, and licence info, expires-after days and max
            // version are shown instead.
            if (prj.SerialType == 0)
            {
                divAdditionalDays.Style.Add(HtmlTextWriterStyle.Display, "inherit");
                divLicenceInfo.Style.Add(HtmlTextWriterStyle.Display, "none");
                divExpiresAfterDays.Style.Add(HtmlTextWriterStyle.Display, "none");
                divMaxVersion.Style.Add(HtmlTextWriterStyle.Display, "none");
            }
            else
            {
                divModule.Style.Add(HtmlTextWriterStyle.Display, "none");
                divAmount.Style.Add(HtmlTextWriterStyle.Display, "none");
                divAdditionalDays.Style.Add(HtmlTextWriterStyle.Display, "none");

                divLicenceInfo.Style.Add(HtmlTextWriterStyle.Display, "inherit");
                divExpiresAfterDays.Style.Add(HtmlTextWriterStyle.Display, "inherit");
                divMaxVersion.Style.Add(HtmlTextWriterStyle.Display, "inherit");
                // The project defaults go into the three custom-key fields only on first load, so
                // the user's entries stay on postbacks.
                if (!IsPostBack)
                {
                    tbExpiresAfterDays.Text = prj.ExpiresAfterDay.ToString();
                    tbLicenceInfo.Text = prj.DefaultLicenceInfo;
                    tbMaxVersion.Text = prj.DefaultMaxVersion;
                }
            }

            // Because InitForm also runs on every postback before generation, a default reseller
            // from the project XML replaces any reseller chosen on the form.
            FillReseller(prj, false);
        }
    }

    /// <summary>
    /// Decides whether the module needs an amount and which caption that field gets. The module
    /// type comes from the project XML, or is 2 when there is no XML. Types 1, 2, 3, 5 and 6 return
    /// "#" plus the text whose ID is "35" followed by the type; for example, type 5 gives ID 355.
    /// Any other type returns "none#". An unknown project or module makes the lookup throw, and the
    /// method then returns "".
    /// </summary>
    private string DisplayAmount(string project, String moduleid)
    {
        try
        {
            log.Debug("LPWASCreateSerialnumber.NeedAmount called for " + project + " / " + moduleid);

            WebProject prj = ASConfiguration.Projects.getProjectByIdOrDesc(project);
            int moduleType = prj.MainProjectXML != null ? prj.MainProjectXML[moduleid].ModuleType : 2;
            string ret = "35" + moduleType.ToString();
            switch (moduleType)
            {
                case 1:
                case 2:
                case 3:
                case 5:
                case 6:
                    return "#" + SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, System.Convert.ToInt32(ret, 10));
                default:
                    return "none#";
            }
        }
        catch (Exception e)
        {
            log.Error("Error in LPWASCreateSerialnumber.NeedAmount: ", e);
            return "";
        }
    }

    /// <summary>
    /// Validates the form in a fixed order and stops at the first problem, writing a
    /// language-specific message into lblError and returning false. Each text box is passed through
    /// ValidateString first and the result written back, so GenerateSerialnumber later reads the
    /// cleaned values. The order is: project, additional days, amount, max tries, number of serial
    /// numbers, expires-after days, then the expiry date format.
    /// </summary>
    private bool CheckInput()
    {
        if (string.IsNullOrEmpty(this.ddlProjects.SelectedValue))
        {
            this.lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", this.lblProjectname.Text.Replace(":", string.Empty));
            this.lblError.Visible = true;
            return false;
        }

        this.tbAdditionalDays.Text = LPWebFrontend.ValidateString(this.tbAdditionalDays.Text);

        // CheckAdditionalDays returns 0 for valid input; each negative code maps to its own
        // message below.
        int checkAdditionalDays = this.CheckAdditionalDays();

        if (checkAdditionalDays == -1)
        {
            this.lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", this.lblAdditionalDays.Text.Replace(":", string.Empty), SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
            this.lblError.Visible = true;
            return false;
        }
        else if (checkAdditionalDays == -2)
        {
            this.lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "must.be.greater.then", this.lblAdditionalDays.Text.Replace(":", string.Empty), "-1");
            this.lblError.Visible = true;
            return false;
        }
        else if (checkAdditionalDays == -3)
        {
            this.lblError.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 641);
            this.lblError.Visible = true;
            return false;
        }
        else if (checkAdditionalDays == -4)
        {
            this.lblError.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 691);
            this.lblError.Visible = true;
            return false;
        }

        this.tbAmount.Text = LPWebFrontend.ValidateString(this.tbAmount.Text);

        // Recomputed here instead of taken from the form, so the amount rule follows the current
        // module. A "none" result makes CheckAmount set the amount to 1.
        string displayAmount = DisplayAmount(ddlProjects.SelectedValue, LPWebFrontend.AcquireModuleID(ddlModules.SelectedValue));
        int checkAmount = this.CheckAmount(displayAmount);
        if (checkAmount == -1)
        {
            // The field name in the message is the caption after '#' in the DisplayAmount result,
            // with any colon removed.
            this.lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", displayAmount.Split(new char[] { '#' })[1].Replace(":", string.Empty), SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
            this.lblError.Visible = true;
            return false;
        }
        if (checkAmount == -2)
        {
            // These bounds are the same 1 and 23328 that CheckAmount tests.
            this.lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "invalid.range", displayAmount.Split(new char[] { '#' })[1].Replace(":", string.Empty), "1", "23328");
            this.lblError.Visible = true;
            return false;
        }
        this.tbExternalGroup.Text = LPWebFrontend.ValidateString(this.tbExternalGroup.Text);
        this.tbExternalID.Text = LPWebFrontend.ValidateString(this.tbExternalID.Text);
        this.tbMaxTries.Text = LPWebFrontend.ValidateString(this.tbMaxTries.Text);

        int checkMaxTries = this.CheckMaxTries();
        if (checkMaxTries == -1)
        {
            this.lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", this.lblMaxTries.Text.Replace(":", string.Empty), SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
            this.lblError.Visible = true;
            return false;
        }
        if (checkMaxTries == -2)
        {
            this.lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "must.be.greater.then", this.lblMaxTries.Text.Replace(":", string.Empty), "0");
            this.lblError.Visible = true;
            return false;
        }

        int checkNumberOfSNs = this.CheckNumberOfSNs();
        if (checkNumberOfSNs == -1)
        {
            this.lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", this.lblNumberOfSNs.Text.Replace(":", string.Empty));
            this.lblError.Visible = true;
            return false;
        }
        if (checkNumberOfSNs == -2)
        {
            this.lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "must.be.greater.then", this.lblNumberOfSNs.Text.Replace(":", string.Empty), "0");
            this.lblError.Visible = true;
            return false;
        }
        if (checkNumberOfSNs == -3)
        {
            // The upper bound of 1000 matches the limit in CheckNumberOfSNs.
            this.lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "invalid.range", this.lblNumberOfSNs.Text.Replace(":", string.Empty), "1", "1000");
            this.lblError.Visible = true;
            return false;
        }

        int checkExpiresAfterDays = this.CheckExpiresAfterDays();
        if (checkExpiresAfterDays == -1)
        {
            this.lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", this.lblExpiresAfterDays.Text.Replace(":", string.Empty), SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
            this.lblError.Visible = true;
            return false;
        }
        if (checkExpiresAfterDays == -2)
        {
            this.lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "must.be.greater.then", this.lblExpiresAfterDays.Text.Replace(":", string.Empty), "0");
            this.lblError.Visible = true;
            return false;
        }

        tbNotice.Text = LPWebFrontend.ValidateString(tbNotice.Text);

        // An empty expiry date is allowed. A non-empty one must be parseable by
        // GetDateFromFormated, which signals failure with DateTime.MinValue.
        if (!string.IsNullOrEmpty(this.tbExpiryDate.Text))
        {
            if (lpwebfrontend.GetDateFromFormated(this.tbExpiryDate.Text, "") == DateTime.MinValue)
            {
                this.lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", this.lblExpiryDate.Text.Replace(":", string.Empty), SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 59));
                this.lblError.Visible = true;
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns 0 when valid, -1 when the additional days are not an integer, -2 when they are
    /// negative, -3 when both additional days and an expiry date are given, and -4 when neither is
    /// given but the module's ActivationStateAfterCPon is 10 or more. For example, "5" with no date
    /// gives 0, "5" with a date gives -3, and both empty for such a module gives -4. Zero days
    /// pass.
    /// </summary>
    private int CheckAdditionalDays()
    {
        try
        {
            if (!string.IsNullOrEmpty(this.tbAdditionalDays.Text))
            {
                if (!string.IsNullOrEmpty(this.tbExpiryDate.Text))
                {
                    return -3;
                }
                if (System.Convert.ToInt32(this.tbAdditionalDays.Text) < 0)
                {
                    return -2;
                }
            }
            else if (string.IsNullOrEmpty(this.tbExpiryDate.Text))
            {
                WebProject prj = ASConfiguration.Projects.getProjectByIdOrDesc(ddlProjects.SelectedValue);

                if (prj != null && prj.MainProjectXML != null && prj.MainProjectXML[ddlModules.SelectedValue] != null
                  && prj.MainProjectXML[ddlModules.SelectedValue].ActivationStateAfterCPon >= 10)
                {
                    return -4;
                }
            }
            return 0;
        }
        catch (Exception e)
        {
            // Convert.ToInt32 throws on non-numeric or out-of-range text, which is reported as -1.
            log.Debug("CreaAK.CheckAdditionalLicences: tbAdditionalDays.Text is no valid integer");
            return -1;
        }
    }

    /// <summary>
    /// Returns 0 when valid, -1 when the text is not numeric, and -2 when it is outside 1 to 23328.
    /// The range is checked as a double before the integer parse, so "1.5" passes the range and
    /// then fails Convert.ToInt32 with -1, while "23329" gives -2.
    /// </summary>
    private int CheckAmount(string displayAmount)
    {
        try
        {
            if (displayAmount.StartsWith("none"))
            {
                // When the module needs no amount, the field is forced to "1" because
                // GenerateSerialnumber still parses tbAmount for KeyGenerator.
                tbAmount.Text = "1";
                return 0;
            }
            if (this.tbAmount.Text == "")
            {
                // An empty amount becomes "0", which then fails the range test with -2.
                this.tbAmount.Text = "0";
            }

            int ret;
            if (System.Convert.ToDouble(this.tbAmount.Text) > 23328 || System.Convert.ToDouble(this.tbAmount.Text) <= 0)
            {
                return -2;
            }
            else
            {
                ret = System.Convert.ToInt32(this.tbAmount.Text);
                return 0;
            }
        }
        catch (Exception e)
        {
            log.Debug("CreaAK.CheckAmount: tbAmount.Text is no valid integer");
            return -1;
        }
    }

    /// <summary>
    /// Empty text is accepted and later counts as 0, which leaves MaxTries unset on custom keys.
    /// Zero or a negative number gives -2, and non-numeric text gives -1.
    /// </summary>
    private int CheckMaxTries()
    {
        try
        {
            if (this.tbMaxTries.Text != "")
            {
                if (System.Convert.ToInt32(this.tbMaxTries.Text) <= 0)
                {
                    return -2;
                }
            }
            return 0;
        }
        catch (Exception e)
        {
            log.Debug("CreaAK.CheckLicenceDays: CheckMaxTries.Text is no valid integer");
            return -1;
        }
    }

    /// <summary>
    /// Empty text returns -1, the same code as a non-integer, so both show the "specify.field"
    /// message. "0" gives -2 and "1001" gives -3; the integer parse runs before the upper-bound
    /// test.
    /// </summary>
    private int CheckNumberOfSNs()
    {
        try
        {
            if (this.tbNumberOfSNs.Text != "")
            {
                if (System.Convert.ToInt32(this.tbNumberOfSNs.Text) <= 0)
                {
                    return -2;
                }
                if (System.Convert.ToDouble(this.tbNumberOfSNs.Text) > 1000)
                {
                    return -3;
                }
            }
            else
            {
                return -1;
            }
            return 0;
        }
        catch (Exception e)
        {
            log.Debug("CreaAK.CheckLicenceDays: CheckNumberOfSNs.Text is no valid integer");
            return -1;
        }
    }

    /// <summary>
    /// Empty text and zero are accepted, a negative number gives -2, and a non-integer gives -1.
    /// When the field is empty, the custom-key path falls back to the project's ExpiresAfterDay.
    /// </summary>
    private int CheckExpiresAfterDays()
    {
        try
        {
            if (!String.IsNullOrEmpty(this.tbExpiresAfterDays.Text)
                && System.Convert.ToInt32(this.tbExpiresAfterDays.Text) < 0)
            {
                return -2;
            }
            return 0;
        }
        catch (Exception e)
        {
            log.Debug("CreaAK.CheckLicenceDays: tbCheckLicenceDays.Text is no valid integer");
            return -1;
        }
    }

    /// <summary>
    /// Creates numberOfSNs serial numbers once CheckInput passes. Afterwards key is tested for '~':
    /// with one it is read as "activationId~customerId~resellerId"; otherwise it is shown as an
    /// error. infoString collects the created keys separated by "&lt;br/&gt;", and infoHeader holds
    /// the caption shown above them. With storeInFile the keys are written to a file and sent as a
    /// download; otherwise they are listed on the page with a link to EditKey.aspx.
    /// </summary>
    private void GenerateSerialnumber(bool storeInFile)
    {
        log.Debug("CreaSN.GenerateSerialnumber called with storeInFile = " + storeInFile.ToString());

        string key = string.Empty;
        if (this.CheckInput())
        {
            int MaxTries = 0;
            if (!string.IsNullOrEmpty(this.tbMaxTries.Text))
            {
                MaxTries = System.Convert.ToInt32(this.tbMaxTries.Text, 10);
            }
            // Converts the entered date from the user's format to "yyyy-MM-dd" for KeyGenerator.
            // The custom-key path parses tbExpiryDate itself.
            string expiryDate = MKDataManipulation.ManipulationItem.DecodeDate(this.tbExpiryDate.Text, lpwebfrontend.userloggedin.User.DateFormat, "yyyy-MM-dd");
            int numberOfSNs = System.Convert.ToInt32(this.tbNumberOfSNs.Text, 10);
            string infoString = string.Empty;
            string infoHeader = string.Empty;
            // unlimInst stays true unless the module's ActivationStateAfterCPon is 10 or more and
            // no expiry date was entered. If determining this throws, the error is logged and true
            // is kept.
            bool unlimInst = true;

            WebProject prj = ASConfiguration.Projects.getProjectByIdOrDesc(ddlProjects.SelectedValue);
            try
            {
                string modId = LPWebFrontend.AcquireModuleID(ddlModules.SelectedValue);
                if (prj.MainProjectXML != null && prj.MainProjectXML[modId].ActivationStateAfterCPon >= 10)
                {
                    if (string.IsNullOrEmpty(expiryDate))
                        unlimInst = false;
                    else
                        unlimInst = true;
                }
            }
            catch (Exception ex)
            {
                log.Error("Unable to determine value for unlimit installations.", ex);
            }

            // The branch is chosen by the project's SerialType: 0 delegates everything to
            // KeyGenerator, and any other value generates custom keys here.
            if (prj.SerialType == 0)
            { //create a default serialnumber
                log.Debug("Generate default serial number.");

                string moduleName = LPWebFrontend.AcquireModuleName(this.ddlModules.SelectedItem.Text);

                // KeyGenerator receives the form values, the session's user directory, Response
                // and Server, and fills infoString and infoHeader through ref. Its return value
                // becomes key.
                key = KeyGenerator.GenerateSerialnumber(
                      ddlProjects.SelectedValue,
                      ddlModules.SelectedValue,
                      this.tbAdditionalDays.Text,
                      expiryDate,
                      System.Convert.ToInt32(this.tbAmount.Text, 10),
                      this.chkKeyDetails.Checked,
                      true,
                      storeInFile,
                      this.tbExternalGroup.Text,
                      this.tbExternalID.Text,
                      this.chkIsLocked.Checked,
                      MaxTries,
                      this.hfCustomerResult.Value,
                      this.hfResellerResult.Value,
                      this.tbReseller.Text,
                      this.tbNotice.Text,
                      Request.UserHostName,
                      numberOfSNs,
                      lpwebfrontend.Language,
                      lpwebfrontend.userloggedin.DBName,
                      ref infoString,
                      ref infoHeader,
                      ASConfiguration.Projects,
                      Session["UserDirectory"].ToString(),
                      Response,
                      Server,
                      unlimInst,
                      lpwebfrontend);

            }
            else
            {
                #region SPECIAL
                // All keys of one request are written through a single connection and transaction,
                // so they are stored together or not at all.
                try
                {
                    using (MySqlConnection connection = new MySqlConnection(ASConfiguration.ConnectionString))
                    {
                        connection.Open();
                        MySqlTransaction transaction = connection.BeginTransaction();

                        try
                        {
                            SelvaLix.Domain.Services.ASActivationService aSActivationService = new SelvaLix.Domain.Services.ASActivationService(connection);

                            for (int injectionCounter = 0; injectionCounter < numberOfSNs; injectionCounter++)
                            {
                                log.Debug("Generate special serial number " + (injectionCounter + 1).ToString() + " of " + numberOfSNs.ToString() + ".");
                                bool bWhile = true;
                                string keyStr = string.Empty;
                                // A candidate is regenerated until no row in tblWASActivation has
                                // it as Entrykey. The candidate's format comes from the project's
                                // SerialType, SerialLength, SerialDelimChar and SerialDelimEvery.
                                while (bWhile)
                                {
                                    keyStr = LPUtils.generateCustomKey(prj.SerialType, prj.SerialLength, prj.SerialDelimChar, prj.SerialDelimEvery);

                                    log.Debug("Check generated key: " + keyStr);
                                    bWhile = SWUtilMySql.existsRecord(ASConfiguration.ConnectionString, "select * from tblWASActivation where Entrykey = '" + MySqlHelper.EscapeString(keyStr) + "'");
                                }

                                log.Debug("Store the key " + keyStr + " in db.");
                                SelvaLix.Domain.Entities.ASActivation aSActivation = new SelvaLix.Domain.Entities.ASActivation();

                                aSActivation.Projectname = prj.Projectname;
                                aSActivation.ModuleID = ddlModules.SelectedValue;
                                aSActivation.Entrykey = keyStr;
                                aSActivation.Keytype = 2;
                                aSActivation.ExternalGroup = this.tbExternalGroup.Text;
                                aSActivation.ExternalID = this.tbExternalID.Text;
                                aSActivation.IsLocked = this.chkIsLocked.Checked;
                                // With MaxTries 0 (an empty field), the entity's MaxTries is left
                                // at its default.
                                if (MaxTries > 0)
                                    aSActivation.MaxTries = MaxTries;
                                aSActivation.Notice = this.tbNotice.Text;
                                aSActivation.LicenceInfo = this.tbLicenceInfo.Text;
                                // Starts from the project's default and is replaced only when
                                // tbExpiresAfterDays has text.
                                int expiresAfterDay = prj.ExpiresAfterDay;
                                if (!String.IsNullOrEmpty(this.tbExpiresAfterDays.Text))
                                {
                                    expiresAfterDay = Convert.ToInt32(this.tbExpiresAfterDays.Text, 10);
                                }
                                aSActivation.ExpiresAfterDays = expiresAfterDay;
                                aSActivation.MaxVersion = this.tbMaxVersion.Text;
                                // ExpiresAt is set only for a non-empty expiry date, which
                                // CheckInput has already verified as parseable.
                                if (!string.IsNullOrEmpty(this.tbExpiryDate.Text))
                                {
                                    aSActivation.ExpiresAt = lpwebfrontend.GetDateFromFormated(this.tbExpiryDate.Text, "");
                                }
                                aSActivation.CreatedBy = lpwebfrontend.userloggedin.DBName;

                                // A failed Save throws with text 127, which rolls back every key
                                // saved earlier in this run.
                                if (aSActivationService.Save(aSActivation, transaction))
                                {
                                    if (!string.IsNullOrEmpty(hfCustomerResult.Value))
                                    {
                                        log.Debug("Create mapping to customer: " + hfCustomerResult.Value);
                                        // The mapping row ties the chosen customer to the
                                        // activation id assigned by Save. The reseller mapping
                                        // below goes into the same table.
                                        SWUtilMySql.execQuery(connection, transaction, "insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values ('" + MySqlHelper.EscapeString(hfCustomerResult.Value) + "', " + aSActivation.idWASActivation.ToString() + ")");
                                    }

                                    if (!string.IsNullOrEmpty(hfResellerResult.Value))
                                    {
                                        log.Debug("Create mapping to reseller: " + hfResellerResult.Value);
                                        SWUtilMySql.execQuery(connection, transaction, "insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values ('" + MySqlHelper.EscapeString(hfResellerResult.Value) + "', " + aSActivation.idWASActivation.ToString() + ")");
                                    }

                                    // key is overwritten for every key created, so the EditKey
                                    // link refers to the last activation of the run.
                                    key = aSActivation.idWASActivation.ToString() + "~" + hfCustomerResult.Value + "~" + hfResellerResult.Value;
                                    infoHeader = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 411);
                                    // The "<br/>" separator is added only between keys, so the
                                    // file path's split yields exactly one line per key.
                                    if (!string.IsNullOrEmpty(infoString))
                                    {
                                        infoString = infoString + "<br/>";
                                    }
                                    infoString = infoString + keyStr;
                                }
                                else
                                {
                                    throw new Exception(SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 127));
                                }
                            }
                            // Commits only after every key and mapping row has been written.
                            transaction.Commit();
                        }
                        catch (Exception sqlEx)
                        {
                            log.Error(string.Format("Error storing serial numbers"), sqlEx);
                            // Rolls back everything written in this run and rethrows to the outer
                            // catch.
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the custom-key path clears infoString and puts the
                    // exception message into key, so no keys are listed.
                    infoString = "";
                    key = ex.Message;
                }
                #endregion SPECIAL
            }

            if (key.Contains("~"))
            {
                if (storeInFile)
                {
                    try
                    {
                        // The file name is the project name with spaces replaced by underscores
                        // plus "-Keylist.txt". It is replaced by the module name when one is
                        // found; for example, module "Pro Edition" gives
                        // "Pro_Edition-Keylist.txt", with any '/' removed.
                        String fileName = prj.Projectname.Trim().Replace(" ", "_") + "-Keylist.txt";
                        String fileName2 = fileName;

                        LPModule md = prj.getModuleByIdOrName(ddlModules.SelectedValue);
                        if (md != null && !string.IsNullOrEmpty(md.ModuleName))
                        {
                            fileName2 = md.ModuleName.Trim().Replace(" ", "_").Replace("/", "") + "-Keylist.txt";
                        }

                        String userDir = Session["UserDirectory"].ToString();
                        // The file is created in the user's directory taken from
                        // Session["UserDirectory"], and an existing file with the same name is
                        // overwritten.
                        String filenameWithPath = SWUtil.fitPath(userDir) + fileName2;
                        using (StreamWriter srIO = File.CreateText(filenameWithPath))
                        {
                            // Splitting on "<br/>" turns the display list back into one key per
                            // line.
                            string[] keys = infoString.Split(new string[] { "<br/>" }, StringSplitOptions.None);
                            foreach (string akey in keys)
                            {
                                srIO.WriteLine(akey);
                            }
                            srIO.Close();
                        }

                        // Sends the written file to the browser under the module-based name.
                        LPWebFrontend.ForceDownload(Response, filenameWithPath, fileName2);
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        // A ThreadAbortException, as raised when a response is ended, is passed on
                        // instead of being shown as an error.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error creating key list file: ", ex);
                        this.lblError.Text = ex.Message;
                        this.lblError.Visible = true;
                    }
                }
                else
                {
                    // Shows the result panel with the key list and the caption from infoHeader.
                    this.divCreatedKey.Visible = true;
                    this.lblKeys.Text = infoString;
                    string[] keys = key.Split(new char[] { '~' });
                    // For key "57~12~" the parts are "57", "12" and "", giving
                    // MKWebRF_idWASActivation=57, MKWebRF_idCustomerInfo=12 and an empty reseller
                    // id.
                    this.lblKeys.NavigateUrl = "~/EditKey.aspx?MKWebRF_idWASActivation=" + keys[0] + "&MKWebRF_idCustomerInfo=" + keys[1] + "&MKWebRF_idCustomerInfoReseller=" + keys[2] + "&PI=0";
                    this.lblInfo.Text = infoHeader;
                    this.lblInfo.Visible = true;
                }
            }
            else
            {
                // Without '~', key carries the error text from KeyGenerator or from the exception.
                this.lblError.Text = key;
                this.lblError.Visible = true;
            }
        }
    }

    #region HTML-EVENTS

    /// <summary>
    /// Runs on every request. It registers the page for AjaxPro, resets the message controls,
    /// checks the user, and makes sure a CreateSerialnumberInfo is in the session. The first load
    /// builds the form, and a postback restores the lists and runs the button action. Any exception
    /// is logged at debug level and, if no LPWebFrontend was found in the session, the user is sent
    /// to Login.aspx with timeout=true.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Registration is repeated on each request so that the browser-side proxies for
            // DetermineModules, ModuleChange and the lookup methods are available.
            AjaxPro.Utility.RegisterTypeForAjax(typeof(CreateSerialnumber));

            bool presenceCheckResult = true;

            this.lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
            this.lblError.Visible = false;
            this.lblInfo.Visible = false;
            this.lblError.Text = "";
            this.hlKeyFile.Visible = false;
            this.divCreatedKey.Visible = false;

            // The user check runs before any form work. The "key" argument is passed through to
            // IsUserValid as given.
            presenceCheckResult = IsUserValid(lpwebfrontend, "key");
            log.Info("CreateSerialnumber.aspx");

            // Creates the holder only once per session, so AJAX calls and postbacks all share the
            // same stored drop-downs.
            if (Session["CreateSerialnumberInfo"] as CreateSerialnumberInfo == null)
            {
                csInfo = new CreateSerialnumberInfo();
                Session.Add("CreateSerialnumberInfo", csInfo);
            }
            else
            {
                csInfo = Session["CreateSerialnumberInfo"] as CreateSerialnumberInfo;
            }

            if (presenceCheckResult)
            {
                // Theme 2 and the sidebar session flag are set on every request that passes the
                // user check.
                Master.Theme = 2;
                Session["ShowLPWASSidebar"] = "true";
                this.InitAjaxCalendar();

                if (!IsPostBack)
                {
                    this.FillLabels();
                    this.FillCombos();
                    // Amount and number of serial numbers both start at 1 on first load.
                    this.tbAmount.Text = "1";
                    this.tbNumberOfSNs.Text = "1";

                    object customerIdXStr = Request.Params["idCustomerInfo"];
                    object modeStr = Request.Params["Mode"];

                    // The query parameters idCustomerInfo and Mode prefill the form. Mode "2"
                    // treats the id as a reseller, and any other Mode value treats it as a
                    // customer. The company name is then read from tblCustomerInfo, and the clear
                    // icon is shown only when a name was found.
                    if (customerIdXStr != null && modeStr != null)
                    {
                        if (modeStr.ToString() == "2")
                        {
                            hfResellerResult.Value = customerIdXStr.ToString();
                            if (!string.IsNullOrEmpty(hfResellerResult.Value))
                            {
                                string sql = "select CompanyName from tblCustomerInfo where idCustomerInfo = '" + MySqlHelper.EscapeString(hfResellerResult.Value) + "'";
                                tbReseller.Text = SWUtilMySql.getStringByQuery(ASConfiguration.ConnectionString, sql, "CompanyName", "");

                                if (!string.IsNullOrEmpty(tbReseller.Text))
                                {
                                    imgClearReseller.Style.Remove("visibility");
                                    tbResellerActTxt.Style.Add("visibility", "hidden");
                                }
                                else
                                {
                                    imgClearReseller.Style.Add("visibility", "hidden");
                                    tbResellerActTxt.Style.Remove("visibility");
                                }
                            }
                            else
                            {
                                imgClearReseller.Style.Add("visibility", "hidden");
                                tbResellerActTxt.Style.Remove("visibility");
                            }
                        }
                        else
                        {
                            hfCustomerResult.Value = customerIdXStr.ToString();
                            if (!string.IsNullOrEmpty(hfCustomerResult.Value))
                            {
                                string sql = "select CompanyName from tblCustomerInfo where idCustomerInfo = '" + MySqlHelper.EscapeString(hfCustomerResult.Value) + "'";
                                tbCustomer.Text = SWUtilMySql.getStringByQuery(ASConfiguration.ConnectionString, sql, "CompanyName", "");

                                if (!string.IsNullOrEmpty(tbCustomer.Text))
                                {
                                    imgClearCustomer.Style.Remove("visibility");
                                    tbCustomernameActTxt.Style.Add("visibility", "hidden");
                                }
                                else
                                {
                                    imgClearCustomer.Style.Add("visibility", "hidden");
                                    tbCustomernameActTxt.Style.Remove("visibility");
                                }
                            }
                            else
                            {
                                imgClearCustomer.Style.Add("visibility", "hidden");
                                tbCustomernameActTxt.Style.Remove("visibility");
                            }
                        }
                    }
                    else
                    {
                        // Without both parameters, both fields start empty, with the placeholder
                        // boxes visible and the clear icons hidden.
                        imgClearCustomer.Style.Add("visibility", "hidden");
                        tbCustomernameActTxt.Style.Remove("visibility");
                        imgClearReseller.Style.Add("visibility", "hidden");
                        tbResellerActTxt.Style.Remove("visibility");
                    }
                }
                else
                {
                    // On postback the project field is pointed at the stored control object, while
                    // the module items are copied one by one into the page's own list and its
                    // stored selection is restored.
                    if (csInfo.Projects != null)
                    {
                        ddlProjects = csInfo.Projects;
                    }

                    if (csInfo.Modules != null)
                    {
                        ddlModules.Items.Clear();
                        for (int i = 0; i < csInfo.Modules.Items.Count; ++i)
                        {
                            ddlModules.Items.Add(csInfo.Modules.Items[i]);
                        }
                        ddlModules.SelectedIndex = csInfo.Modules.SelectedIndex;
                    }

                    // Rebuilds row visibility and the amount caption for the current selection
                    // before any button action. Passing true keeps the typed max tries.
                    this.InitForm(true);

                    // The master page reports which button was used: "save" lists the keys on the
                    // page, "createList" writes them to a file for download, and "cancel" leaves
                    // the page.
                    switch (Master.BtnAction)
                    {
                        case "save":
                            this.GenerateSerialnumber(false);
                            break;
                        case "createList":
                            this.GenerateSerialnumber(true);
                            break;
                        case "cancel":
                            this.lbCancel_Click(sender, e);
                            break;
                    }
                    // Cleared after dispatch, so the action is handled once.
                    Master.BtnAction = string.Empty;
                }
            }
            else
            {
                log.Debug("Access Denied!");
                // Users rejected by IsUserValid are sent to the start page with access=denied.
                Response.Redirect("Start.aspx?access=denied");
            }
        }
        catch (Exception ex) { log.Debug("An error in Create Serial Number Page Load : " + ex); if (lpwebfrontend == null) { Response.Redirect("Login.aspx?timeout=true"); } }
    }

    /// <summary>
    /// Leaves the page without creating anything. Page_Load calls it directly for the "cancel"
    /// action.
    /// </summary>
    protected void lbCancel_Click(object sender, EventArgs e)
    {
        log.Debug("CreaSN.Cancel called");
        Response.Redirect("Start.aspx");
    }

    #endregion
}
