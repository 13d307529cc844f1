/*
 * Code-behind for an admin page that shows and edits the single company record, its logo,
 * timezone, password expiry and two-factor setting, and also shows hosting, Customer Portal and
 * activation-licence state. On the first request Page_Load reads the record from MySQL, keeps it
 * in Session["CompanyInformation"] and fills the controls in a fixed order: labels, form, hosting
 * package, licences, Customer Portal. On postback the same object is taken back from the session
 * and the master page's BtnAction picks save or cancel. Save copies the control values into that
 * object and writes it through CompanyInformationService. Logo changes and key activation run from
 * their own image buttons.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelvaLix.Domain.Common;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using System.IO;
using SelvaLix;
using System.Reflection;
using MySql.Data.MySqlClient;
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.Domain.Aggregates;
using MelriRa;
using SelvaLix.Impl;
using SelvaLix.service;

public partial class CompanyInformationView : ActivationServerPage
{
    private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	/// <summary>
	/// Taken from the session in Page_Load and used for the UI language and date formatting in
	/// nearly every method, so no Fill or Save method works before Page_Load has set it.
	/// </summary>
	private LPWebFrontend lpwebfrontend = null;
	/// <summary>
	/// Built fresh on each request: from the database on first load, from the session on postback.
	/// Save changes this same session object in place.
	/// </summary>
	private CompanyInformation compInfo = null;

    // Pointer to Masterpagefile
    public new ASMaster Master
    {
        // Hides the base Master property with a typed version, so Theme and BtnAction can be
        // reached without a cast at each use; it throws if the page runs under another master
        // type.
        get { return (ASMaster)base.Master; }
    }

	/// <summary>
	/// Puts localized text from LanguageCollection into every static label. It only needs
	/// lpwebfrontend.Language and global configuration, so it can run before the company record is
	/// known.
	/// </summary>
	private void FillLabels()
	{
		log.Debug("CompInfo.FillLabels called");

		lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 28); // Page Header
		lblSubHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 417); // Sub Header
        lblSave.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 72); // Save Button
        lblCancel.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 34); // Cancel Button

		lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 419); // Information

		lblCompanyName.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 192); // Company Name:
		lblLogo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 415); // Logo:
		lblHostingPackage.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 416); // Hosting Package:
		lblHostingID.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 520); // HostingID:
		lblHostingValidFrom.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 521); // ValidFrom:
		lblHostingValidTo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 522); // ValidTo:
		lblTimezone.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 620); // Timezone:

		lblSubHeaderWin.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 317); // Activation State WinServer
		lblActivationStateWin.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 621); // This WinServer is not activated at all
		lblActivationStateMac.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 622); // This MacServer is not activated at all
		lblSubHeaderApplyKey.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 625); // Apply an activation key
		lblApplyKey.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 556); // Activation Key:

		imgbtnApplyKey.ToolTip = LanguageCollection.getTextForID(lpwebfrontend.Language, 626); // Apply Key

        // The basic-hosting notice wins over the expiry notice. When neither applies,
        // lblBasicHosting keeps whatever visibility the markup gives it.
        if (ASConfiguration.IsHosting && ASConfiguration.BasicLicense)
        {
            lblBasicHosting.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 665); // Basic Hosting Licenses do not allow access to the Administration Backend of the WarehouseAssistant.
            lblBasicHosting.Visible = true;
        }
        else if (ASConfiguration.IsLicenseExpired)
        {
            lblBasicHosting.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 690); // This Hosting Package is expired. The whole WarehouseAssistant will be inaccessibile.
            lblBasicHosting.Visible = true;
        }
		imgHostingInfo.AlternateText = LanguageCollection.getTextForID(lpwebfrontend.Language, 682); // For more informations about your hosting package please contact Support at
        // The help link points to one of two fixed help pages, picked only by
        // ASConfiguration.IsMME.
        if (ASConfiguration.IsMME)
        {
            hlHostingInfo.NavigateUrl = "http://docs.example/onlinehelp/lpmme/was/admin/6.0/help2000/index.html?term-web_service_request.htm";
        }
        else
        {
            hlHostingInfo.NavigateUrl = "http://docs.example/onlinehelp/lp/was/admin/6.0/help2000/index.html?term-web_service_request.htm";
        }

        lblPwdExpiryPeriod.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3168); // Password expiry period:
		lblIsTwoFactAuthEnabled.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3188); // Enable two factor authentication:

        lblCustomerPortalInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4171); // Customer Portal
        lblCPPackage.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4172); // Package
        lblCPNoOfUsers.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4173); // Regitered Users
        lblCPNoOfRegUsers.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4177); // Number of regitered Users
        
        // The OneProcess Hosting ID field is shown only on non-hosting installs.
        // FillCustomerPortalPackageInfo and Save use the same condition to read and write it.
        lblOPHostingID.Visible = !ASConfiguration.IsHosting;
        txtOPHostingID.Visible = !ASConfiguration.IsHosting;
        lblOPHostingID.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6029); // OneProcess Hosting ID:
    }

	/// <summary>
	/// Copies compInfo into the editable controls. It needs compInfo to be non-null, so it runs
	/// only after Page_Load has loaded or created the record.
	/// </summary>
	private void FillForm()
	{
		tbCompanyName.Text = compInfo.CompanyName;
		// Passes a fixed image path under pagecontent/img together with the record. When the call
		// returns true, the page shows that same path as the logo and hides the upload area;
		// otherwise the upload area is shown.
		bool exist = CompanyInformationService.getLogoInto(ASConfiguration.ConnectionString, Server.MapPath("pagecontent/img/Mirage_AS6_Logo.png"), compInfo);
		if (exist)
		{
			divUplLogo.Visible = false;
			divImgLogo.Visible = true;
            imgCompanyLogo.ImageUrl = "pagecontent/img/Mirage_AS6_Logo.png";
		}
		else
		{
			divUplLogo.Visible = true;
			divImgLogo.Visible = false;
		}

		try
        {
            // Binds every system time zone, using the zone Id as the value, so the stored Timezone
            // string has to match a TimeZoneInfo Id exactly.
            ddlTimezone.DataSource = TimeZoneInfo.GetSystemTimeZones();
            ddlTimezone.DataValueField = "Id";
            ddlTimezone.DataTextField = "DisplayName";
            ddlTimezone.DataBind();
        }
        catch (Exception e2)
        {
            log.Error("Error while filling timezone list:", e2);
        }

        try
        {
            // An empty stored timezone falls back to the server's local zone. A stored Id that is
            // not in the bound list makes the SelectedValue setter throw, which the catch only
            // logs.
            if (!String.IsNullOrEmpty(compInfo.Timezone))
            {
                ddlTimezone.SelectedValue = compInfo.Timezone;
            }
            else
            {
                ddlTimezone.SelectedValue = TimeZoneInfo.Local.Id;
            }
        }
        catch (Exception e2)
        {
            log.Error("Error while setting the selected timezone:", e2);
        }
        // On hosting installs the timezone is shown but locked. The tooltip repeats the selected
        // Id, which may be longer than the visible width.
        ddlTimezone.Enabled = !ASConfiguration.IsHosting;
        ddlTimezone.ToolTip = ddlTimezone.SelectedValue;

		divApplyKey.Visible = !ASConfiguration.IsHosting;


		try
		{
			// The items are added only on first load and come back from view state on postback.
			// "never" is stored as 0, which is what Save converts back with Convert.ToInt32.
			ddlPwdExpiryPeriod.Items.Add(new ListItem("30", "30"));
			ddlPwdExpiryPeriod.Items.Add(new ListItem("45", "45"));
			ddlPwdExpiryPeriod.Items.Add(new ListItem("60", "60"));
			ddlPwdExpiryPeriod.Items.Add(new ListItem("90", "90"));
			ddlPwdExpiryPeriod.Items.Add(new ListItem("never", "0"));
		}
		catch (Exception e2)
		{
			log.Error("Error while filling password expiry period list:", e2);
		}

		try
		{
			// The stored period is selected by its text form, for example 60 becomes "60". A value
			// that is not one of 30, 45, 60, 90 or 0 throws in the setter and is only logged,
			// leaving the first item selected.
			if (!String.IsNullOrEmpty(compInfo.PasswordExpiryPeriod.ToString()))
			{
				ddlPwdExpiryPeriod.SelectedValue = compInfo.PasswordExpiryPeriod.ToString();
			}
			else
			{
				ddlPwdExpiryPeriod.SelectedValue = "45";
			}
		}
		catch (Exception e2)
		{
			log.Error("Error while setting the selected password expiry period:", e2);
		}

		try
		{
			// Maps the stored flag straight onto the checkbox; Save reads it back the same way.
			if (compInfo.TwoFactorAuth)
			{
				chkIsTwoFactAuthEnabled.Checked = true;
			}
			else
			{
				chkIsTwoFactAuthEnabled.Checked = false;
			}
		}
		catch (Exception e2)
		{
			log.Error("Error while setting the two factor authentication:", e2);
		}
	}

    /// <summary>
    /// Shows the hosting block only on hosting installs, but fills its labels whenever HostingData
    /// exists.
    /// </summary>
    private void FillHostingPackageInfo()
    {
        divHosting.Visible = ASConfiguration.IsHosting;
		if (ASConfiguration.HostingData != null)
		{
			lblHostingPackageTxt.Text = ASConfiguration.HostingData.HostingPackage;
			// DateTime.MinValue means the date is not set, so the label keeps its markup text and
			// no formatted date is shown.
			if (ASConfiguration.HostingData.ActiveFrom != DateTime.MinValue)
			{
				lblHostingValidFromTxt.Text = lpwebfrontend.GetFormatedDateString(ASConfiguration.HostingData.ActiveFrom, false);
			}

			if (ASConfiguration.HostingData.ActiveUntil != DateTime.MinValue)
			{
				lblHostingValidToTxt.Text = lpwebfrontend.GetFormatedDateString(ASConfiguration.HostingData.ActiveUntil, false);
			}

			lblHostingIDTxt.Text = ASConfiguration.HostingData.HostingId;
			lblHostingInfo.Text = ASConfiguration.HostingData.GetInfoString(lpwebfrontend.Language);
		}
	}

    /// <summary>
    /// Shows either the Customer Portal package details or a localized error, depending on the
    /// result code that CPConfiguration reports.
    /// </summary>
    private void FillCustomerPortalPackageInfo()
    {
        // Uses the same non-hosting condition as FillLabels, so the textbox is filled only when it
        // is visible.
        if (!ASConfiguration.IsHosting)
        {
            txtOPHostingID.Text = compInfo.HostingID;
        }
        // Result code 0 means success. Any other code hides the details block and shows the error
        // label in its place.
        int resultCode = CPConfiguration.getCPResultcode();
        divCPInfo.Visible = resultCode == 0;
        lblCPError.Visible = resultCode != 0;
        if(resultCode == 0)
        {
            int licensedNoOfUsers = CPConfiguration.getCPLicensedNoOfUsers();
            // A licensed user count of 0 turns the package name red; any other count, for example
            // 25, leaves it dim grey.
            if (licensedNoOfUsers == 0) this.cpPackageTxt.ForeColor = System.Drawing.Color.Red; else this.cpPackageTxt.ForeColor = System.Drawing.Color.DimGray;

            cpPackageTxt.Text = CPConfiguration.getCPPackageName();
            cpNoOfUsersTxt.Text = Convert.ToString(licensedNoOfUsers);
            cpNoOfRegUsers.Text = Convert.ToString(CPConfiguration.getCPCurrentNoOfUsers());

        }
        else
        {
            lblCPError.Text = GetCPResultErrorText(resultCode);
        }
    }

    /// <summary>
    /// Maps Customer Portal result codes to UI text. Codes 3040, 3015 and any code not listed all
    /// give the same text (6020); only 3018, 3010 and 3019 have their own messages.
    /// </summary>
    protected string GetCPResultErrorText(int errorCode)
    {
        string resultText = String.Empty;
        switch (errorCode)
        {
            case 3040: resultText = LanguageCollection.getTextForID(lpwebfrontend.Language, 6020); break;// Undefined server error
            case 3018: resultText = LanguageCollection.getTextForID(lpwebfrontend.Language, 6021); break;// CP Hosting ID not found!
            case 3010: resultText = LanguageCollection.getTextForID(lpwebfrontend.Language, 6022); break;// HostingID not specified!
            case 3019: resultText = LanguageCollection.getTextForID(lpwebfrontend.Language, 6023); break;// OneProcess Hosting ID not specified!
            case 3015: resultText = LanguageCollection.getTextForID(lpwebfrontend.Language, 6020); break;// No such connection (Database not reachable)
            default: resultText = LanguageCollection.getTextForID(lpwebfrontend.Language, 6020); break;// Undefined server error
        }
        return resultText;
    }

    /// <summary>
    /// Runs on the save button. It handles a possible logo upload first, then copies every form
    /// value into the session-held compInfo, and only then writes the record. A failed upload does
    /// not stop the other fields from being saved.
    /// </summary>
    private void Save()
    {
        bool storeLogo = false;

        // Uploaded
        if (this.uploadLogo.PostedFile != null && !String.IsNullOrEmpty(this.uploadLogo.PostedFile.FileName))
        {
            // Upload writes the posted file to pagecontent/img under its bare file name. The path
            // built below must use that same name so storeLogo reads the file that was just
            // written.
            this.Upload();
            string postedName = this.uploadLogo.PostedFile.FileName;
            // The extension is checked again here because Upload returns early on a rejected type
            // without telling the caller; without this check storeLogo would be pointed at a file
            // that was never written.
            if (IsAllowedLogoFile(postedName))
            {
                string logo = Server.MapPath("pagecontent/img/" + GetUploadFileName(postedName));
                storeLogo = CompanyInformationService.storeLogo(ASConfiguration.ConnectionString, logo, compInfo);
            }
        }
        // These values go into the object kept in the session, so they stay on compInfo for later
        // postbacks even if the database save below fails.
        compInfo.CompanyName = tbCompanyName.Text;
		compInfo.Timezone = ddlTimezone.SelectedValue;
        compInfo.PasswordExpiryPeriod = Convert.ToInt32(ddlPwdExpiryPeriod.SelectedValue);
        compInfo.TwoFactorAuth = chkIsTwoFactAuthEnabled.Checked;
        // On non-hosting installs the OneProcess Hosting ID is editable. The cached Customer
        // Portal licence data is reset so it is fetched again against the new ID.
        if (!ASConfiguration.IsHosting)
        {
            compInfo.HostingID = txtOPHostingID.Text;
            CPConfiguration.ResetLicenseInfo();
        }
        try
        {
            // Each save opens its own connection, and the using block disposes it before any
            // redirect below.
            using (var conn = new MySqlConnection(ASConfiguration.ConnectionString))
            {
                conn.Open();
                var serve = new CompanyInformationService(conn);
                if (serve.Save(this.compInfo))
                {
                    lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 421); // Data sent.
                    lblInfo.Visible = true;
                }
                else
                {
                    lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
                    lblError.Visible = true;
                }
            }

            // After a new logo has been stored, the page is reloaded with a plain GET, so the
            // first-load path reads the record again and shows the new logo.
            if (storeLogo)
            {
                Response.Redirect("CompanyInformationView.aspx");
            }
        }
        catch (Exception e)
        {
            log.Error("CompanyInformationView.Save causes an exception: ", e);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// Saves the posted file into pagecontent/img and reports problems only through lblError. It
    /// returns nothing, so callers cannot tell whether the file was written.
    /// </summary>
    private void Upload()
    {
        string filePath = this.uploadLogo.PostedFile.FileName;
        try
        {
            if (!String.IsNullOrEmpty(filePath))
            {
                log.Debug("Upload file: " + filePath);

                string filename = GetUploadFileName(filePath);
                // The type check runs on the bare name, after the client's directory part has been
                // removed.
                if (!IsAllowedLogoFile(filename))
                {
                    log.Error("Upload file type not allowed: " + filename);
                    lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
                    lblError.Visible = true;
                    return;
                }
                // Speichern des Files im Verzeichnis /pagecontent/img
                this.uploadLogo.PostedFile.SaveAs(Server.MapPath(".\\pagecontent\\img\\") + filename);
            }
            else
            {
                log.Error("No upload file specified!");
                lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblLogo.Text.Replace(":", String.Empty));
                lblError.Visible = true;
            }
        }
        catch (Exception e)
        {
            log.Error("CompanyInformationView.Upload causes an exception: ", e);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// Removes any client-side directory part with either separator: "C:\logos\a.png" becomes
    /// "a.png". When there is no separator, LastIndexOfAny returns -1, so +1 gives 0 and the whole
    /// name is returned.
    /// </summary>
    private static string GetUploadFileName(string postedName)
    {
        return postedName.Substring(postedName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
    }

    /// <summary>
    /// Compares the lower-cased extension with an allow-list, so "Logo.PNG" gives ".png" and
    /// passes, while a name with no extension gives an empty string and fails.
    /// </summary>
    private static bool IsAllowedLogoFile(string postedName)
    {
        string ext = Path.GetExtension(GetUploadFileName(postedName)).ToLowerInvariant();
        return ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".gif" || ext == ".bmp";
    }

	/// <summary>
	/// Deletes the logo file named in compInfo.Logo, clears the field, saves the record and reloads
	/// the page. Any exception, including a failed delete, is swallowed without feedback.
	/// </summary>
	private void DeleteImage()
	{
		try
		{
			string filePath = Server.MapPath(".\\pagecontent\\img\\") + compInfo.Logo;
			compInfo.Logo = "";
			System.IO.File.Delete(filePath);
			Save();
			Response.Redirect("CompanyInformationView.aspx");
		}
		catch (Exception)
		{ }
	}

	/// <summary>
	/// Both activation states start with the same text (232) and are changed only by a matching
	/// licence entry. Licence types other than "win" and "mac" are skipped.
	/// </summary>
	private void LoadLicenceInfo()
	{
		// update activation infos
		lblActivationStateTxtWin.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 232);
		lblActivationStateTxtMac.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 232);

		if (ASConfiguration.ASLicenceInfos != null)
		{
			foreach (ASLicenceInfo asLicenceInfo in ASConfiguration.ASLicenceInfos)
			{
				switch (asLicenceInfo.Type)
				{
					// The applied serial and its caption are shown only on non-hosting installs
					// where this platform is allowed; otherwise those labels keep their markup
					// visibility.
					case "win":
						log.Debug("Read win license information");
						lblActivationStateTxtWin.Text = ASConfiguration.isWinAllowed() ? LanguageCollection.getTextForID(lpwebfrontend.Language, 231) : LanguageCollection.getTextForID(lpwebfrontend.Language, 232);
						if (!ASConfiguration.IsHosting && ASConfiguration.isWinAllowed())
						{
							lblKeyAppliedTxtWin.Visible = true;
							lblKeyAppliedTxtWin.Text = ASConfiguration.getWinSerial();
							lblKeyAppliedWin.Visible = true;
							lblKeyAppliedWin.Text =LanguageCollection.getTextForID(lpwebfrontend.Language, 4107);
						}
						break;
					case "mac":
						log.Debug("Read mac license information");
						lblActivationStateTxtMac.Text = ASConfiguration.isMacAllowed() ? LanguageCollection.getTextForID(lpwebfrontend.Language, 231) : LanguageCollection.getTextForID(lpwebfrontend.Language, 232);
						if (!ASConfiguration.IsHosting && ASConfiguration.isMacAllowed())
						{
							lblKeyAppliedMac.Visible = true;
							lblKeyAppliedMac.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4107);
							lblKeyAppliedTxtMac.Visible = true;
							lblKeyAppliedTxtMac.Text = ASConfiguration.getMacSerial();
						}
						break;
				}
			}
		}
		else
		{
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 634); // Activation server not avaliable
			lblError.Visible = true;
		}
	}

	/// <summary>
	/// Activates a new key in two steps. ApplyNewSerial validates the key locally, and only if it
	/// returns 0 is the online result read through GetLastOnlineResultFor. The key and the company
	/// name must both be filled in first.
	/// </summary>
	private void ApplyKey()
	{
		try
		{
			if (ASConfiguration.ASLicenceInfos != null)
			{
				if (String.IsNullOrEmpty(tbApplyKey.Text))
				{
					lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend. Language, "specify.field", lblApplyKey.Text);
				}
				else if (String.IsNullOrEmpty(tbCompanyName.Text))
				{
					lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblCompanyName.Text);
				}
				else
				{
					// A non-zero result here means the key was rejected before any online check,
					// so the user gets the generic invalid-key text and not a detailed code
					// message.
					int result = ASConfiguration.ApplyNewSerial(tbApplyKey.Text);
					if (result == 0)
					{
						// A non-zero online result is turned into a specific message by
						// GetDetailedErrorResult.
						result = ASConfiguration.GetLastOnlineResultFor(tbApplyKey.Text);
						if (result == 0)
						{
							log.Debug("key applied successfully");
						}
						else
							{
								log.Error("ApplyKey GetLastOnlineResultFor causes an error : " + result.ToString());
								lblError.Text = GetDetailedErrorResult(result);
								lblError.Visible = true;
							}
					}
					else
					{
						log.Error("Serial is not valid and won't be stored for online checks : " + result.ToString());
						lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4108); // Invalid key applied, please try again
						lblError.Visible = true;
					}
				}
			}
			else
			{
				lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 634); // Activation server not avaliable
				lblError.Visible = true;
			}
		}
		catch (Exception ex)
		{
			log.Error("ApplyKey causes an exception:", ex);
			lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
		}
	}

    /// <summary>
    /// Turns an online activation result code into UI text. Codes that are listed replace the whole
    /// text with their own message, with no number shown.
    /// </summary>
    private string GetDetailedErrorResult(int result)
    {
        // The default keeps the code visible to the user: for example code 4242 gives "4242 : "
        // followed by the activation-server-unavailable text.
        string detailedErrorText = result.ToString() + " : " + LanguageCollection.getTextForID(lpwebfrontend.Language, 634); // Activation server not avaliable
        switch (result)
        {
            case 3002: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2018); break;// Serial number not found
            case 3003: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2019); break;// Serial number locked by other company name
            case 3004: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2020); break;// Serial number not from this supplier
            case 3005: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2021); break;// Serial number is blocked
            case 3006: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2022); break;// Old serial reactivation not possible
            case 3007: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2023); break;// Company name not stored for serial number
            case 3008: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2024); break;// Serial number is deactivated
            case 3009: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2025); break;// Job name urls do not match
            case 3010: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2026); break;// Job name url does not match
            case 3011: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2027); break;// DB name url does not match
            case 3012: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2028); break;// MAC address list not matching
            case 3013: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2029); break;
            case 3014: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2030); break;// computer name not matching
            case 3015: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2031); break;// winport not matching
            case 3016: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2032); break;// macaddress not matching
            case 3017: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2033); break;// HostingID not matching license
            case 3018: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2013); break;// License reactivation not allowed
            case 3020: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2035); break;// Serial expired
            case 3021: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2053); break;// Hosting License expired
            case 3030: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2036); break;// License state could not be changed
            case 3040: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2045); break;// SGTIN-Hosting Package Max Bin Address not matching license
            case 3997: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2058); break;// Customer Data Inconsistent
            case 3999: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2037); break;// Connection to online license validation server failed
            case 3998: detailedErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2038); break;// Communication error with server
            default: break;

        }
        return detailedErrorText;
    }



	/// <summary>
	/// Checks the session and admin rights, then either builds the page on the first request or
	/// dispatches the master page's button action on postback.
	/// </summary>
	protected void Page_Load(object sender, System.EventArgs e)
	{
		try
        {
            // If the session has expired, this is null. The code below then throws when it uses
            // the language, and the outer catch sends the user to the login page.
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

            bool userIsValid = true;
            lblInfo.Visible = false;

            if (!lblError.Visible) lblError.Text = "";

            // Only users who pass the "admin" check reach the page; everyone else is redirected to
            // Start.aspx with access=denied.
            userIsValid = IsUserValid(lpwebfrontend, "admin");
            log.Info("AddActivationRequest.aspx");

            if (userIsValid)
            {
                Master.Theme = (int)ASMaster.Themes.ContentPage;
                Session["ShowLPWASSidebar"] = "true";

                // Database loading and control filling happen only on the first request. Postbacks
                // depend on the session copy and on view state instead.
                if (!IsPostBack)
                {
                    try
					{
						using (var conn = new MySqlConnection(ASConfiguration.ConnectionString))
						{
							conn.Open();
							var serve = new CompanyInformationService(conn);
							// Exactly one row is expected. Zero or several rows give a new empty
							// record with the 45-day default, so a save then writes that new
							// record.
							var list = serve.LoadByQuery("select * from tblCompanyInformation");
							if (list != null)
							{
								// A null list leaves compInfo null. The Fill methods that run next
								// read compInfo and then throw, which ends in the outer catch.
								if (list.Count == 1)
								{
									compInfo = list[0];
								}
								else
								{
									compInfo = new CompanyInformation();
									compInfo.PasswordExpiryPeriod = 45;
								}
							}
							else
							{
								log.Error("No company information read.");
								lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 420); // No company information found
								lblError.Visible = true;
							}
						}
					}
                    catch (Exception ex)
                    {
                        log.Error("CompanyInformationView.Page_Load causes an exception: ", ex);
                        lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 420); // No company information found
						lblError.Visible = true;
                    }
					// Stores the record before the controls are filled, so that postbacks from
					// this page get back the same object in Save and in the button handlers.
					Session["CompanyInformation"] = compInfo;
					FillLabels();
					FillForm();
					FillHostingPackageInfo();
					LoadLicenceInfo();
                    FillCustomerPortalPackageInfo();
                }
                else
                {
					// The object restored here is the one Save changes. If the session entry is
					// missing, compInfo is null and saving fails into Save's catch.
					compInfo = Session["CompanyInformation"] as CompanyInformation;

                    // The save and cancel buttons live on the master page and report themselves
                    // through BtnAction, so the action is dispatched here and not through a
                    // control event.
                    switch (Master.BtnAction)
                    {
                        case "save":
                            lbSave_Click(sender, e);
                            break;
                        case "cancel":
                            lbCancel_Click(sender, e);
                            break;
                        default:
                            break;
                    }
                    // Clearing the action stops it from running again on the next postback.
                    Master.BtnAction = String.Empty;
                }
            }
            else
            {
                log.Debug("Access Denied!");
                Response.Redirect("Start.aspx?access=denied");
            }
        }
        catch (Exception ex)
        {
            log.Debug("An error in Company Information Page Load : " + ex);
            // Only a missing frontend session leads to the login redirect; other errors are logged
            // and the page renders as far as it got.
            if (lpwebfrontend == null)
            {
                Response.Redirect("Login.aspx?timeout=true");
            }
        }
    }

	#region Buttons
    /// <summary>
    /// Also called directly from Page_Load when the master page reports "save".
    /// </summary>
    protected void lbSave_Click(object sender, EventArgs e)
    {
        log.Debug("CompInfo.Send called");
        Save();        
    }

    protected void lbCancel_Click(object sender, EventArgs e)
    {
        log.Debug("CompInfo.Cancel called");
        Response.Redirect("Start.aspx");
    }

    /// <summary>
    /// Stores the file on disk only; the record's logo is not changed until a save runs.
    /// </summary>
    protected void imgbtnUpload_Click(object sender, ImageClickEventArgs e)
    {
        log.Debug("CompInfo.Upload called");
        Upload();
    }

    /// <summary>
    /// Clears the logo through the service and reloads the page only if the call succeeds, so the
    /// first-load path then shows the upload area again.
    /// </summary>
    protected void imgbtnDelete_Click(object sender, ImageClickEventArgs e)
    {
        log.Debug("CompInfo.Upload called");
        var deleted=CompanyInformationService.clearLogo(ASConfiguration.ConnectionString, compInfo);
		if (deleted)
		{
			Response.Redirect("CompanyInformationView.aspx");
		}
    }

	/// <summary>
	/// The licence labels are refreshed right after applying a key so that a successful activation
	/// shows its new state and serial in the same response.
	/// </summary>
	protected void imgbtnApplyKey_Click(object sender, ImageClickEventArgs e)
	{
		ApplyKey();
		LoadLicenceInfo();
	}
	#endregion

}
