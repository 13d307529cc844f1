/*
 * Deactivates either a single module or a whole licence for an activation record, after collecting
 * the entry key, a token and installation codes. Page_Load checks the session user. On first load
 * it fills the captions and, when given an idWasActivation parameter, loads the record and builds
 * the installation-code grid from the project settings. On a postback it reloads the record from a
 * hidden field and dispatches the master page's button action to save or cancel. Save runs
 * CheckInput's chain of checks, and only if every check passes does Send log the request and call
 * the web-service worker. Page_Load stores the session's LPWebFrontend in lpwebfrontend, and every
 * other method reads language and user data from it.
 */
using System;
using System.Web.UI.WebControls;
using MelriRa;

namespace SelvaLix
{
    /// <summary>
    /// Page behind the deactivation form. All text lookups need lpwebfrontend, so every method
    /// except the two Ajax lookups assumes Page_Load has already run in the same request.
    /// </summary>
    public class DeactivateModule : global::ActivationServerPage
    {
        protected Image imgHeader;
        protected Label lblHeader;
        protected Label lblInformation;
        protected Label lblError;
        protected Label lblInfo;
        protected RequiredFieldValidator rfvEntrykey;
        protected Label lblSubHeader;
        protected Image imgSearchKey;
        /// <summary>
        /// Entry key of the activation. LoadActivationInformation fills it from the record, and
        /// CheckInput normalizes it through ValidateString before anything else reads it.
        /// </summary>
        protected TextBox tbEntrykey;
        protected Label lblEntrykey;
        protected Label lblProjectTxt;
        protected Label lblProjectname;
        protected Label lblModuleIDTxt;
        protected Label lblModuleID;
        protected Label lblResellerTxt;
        protected Label lblReseller;
        protected Label lblCustomerTxt;
        protected Label lblCustomer;
        /// <summary>
        /// The token is only checked for being non-empty in CheckToken; Send does not read it.
        /// </summary>
        protected TextBox tbToken;
        protected Label lblToken;
        protected Label lblInstCode;
        protected Label lblReactivationDescription;
        protected Label lblInstCodeDescription;
        /// <summary>
        /// Installation-code grid. Column index 4 of each row holds the typed code, and both
        /// GenerateInstCodeString and CheckInstCode read it from there.
        /// </summary>
        protected DropDownMultiBox ddmbInstCodes_DM;
        protected Label lblSave;
        protected Label lblCancel;
        protected Label lblKeyHeader;
        protected Label lblKeys;
        protected HiddenField hfInstCodeInfo;
        protected HiddenField hfInstCodeTypeInfo;
        protected HiddenField hfInstCodes2Check;
        /// <summary>
        /// Carries the activation id across postbacks; Page_Load reloads the record from it
        /// whenever it is non-empty.
        /// </summary>
        protected HiddenField hfIdWASActivation;

        /// <summary>
        /// One logger shared by all instances of the page, named after the declaring type.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Session object taken from Session["LPWebFrontend"] in Page_Load. It supplies the
        /// language for every text lookup and, in Send, the logged-in user's database name.
        /// </summary>
        private MelriRa.LPWebFrontend lpwebfrontend;

        /// <summary>
        /// Hides the base Master with a typed cast, so Theme and BtnAction can be used without
        /// casting at each call.
        /// </summary>
        public new ASMaster Master
        {
            get { return (ASMaster)base.Master; }
        }

        /// <summary>
        /// Counts Send calls for this page instance. ASP.NET creates a new page object per request,
        /// so the count starts at zero on every request.
        /// </summary>
        private int iRequestCount = 0;

        #region EVENTS
        /// <summary>
        /// Validates the form and, on success, asks the service layer to deactivate. Every
        /// exception is logged and replaced by a generic localized error in lblError. A non-zero
        /// service return code is only logged.
        /// </summary>
        private void Send()
        {
            try
            {
                if (CheckInput())
                {
                    // Data worker on the configured connection string. It both records the request
                    // and is passed into the deactivation call below.
                    service.DataWorker dw = new service.DataWorker(service.ASConfiguration.ConnectionString, string.Empty);
                    service.WSWorker wsw = new service.WSWorker();
                    // The project is looked up by the text of the project label, which
                    // LoadActivationInformation filled from the activation record.
                    service.WebProject project = service.ASConfiguration.Projects.getProjectByIdOrDesc(lblProjectTxt.Text);
                    service.LPAdvResult slr = null;

                    // The request is written to the protocol before createObjects runs, so it is
                    // recorded even if object creation then fails. Both the licence and the module
                    // path log the DeactivateModule request type.
                    dw.protocolAdvRequest(SelvaLix.Impl.WebFrontendHelper.GetUserIp(Context.Request), new service.LPAdvRequest { Projectname = lblProjectTxt.Text, Modulename = lblModuleIDTxt.Text, EntryKey = tbEntrykey.Text, InstCodes = GenerateInstCodeString(), Requesttype = (int)service.LPAdvRequest.EnumRequesttype.art_DeactivateModule, CallerType = "User" }, 0);
                    if (dw.createObjects())
                    {
                        // Turns the module label text into a module id. When the result is empty,
                        // neither deactivation call is made and nothing is shown to the user.
                        string sModule = MelriRa.LPWebFrontend.AcquireModuleID(lblModuleIDTxt.Text);
                        // Database name of the logged-in user, handed to whichever deactivation
                        // call runs.
                        string DBNameX = lpwebfrontend.userloggedin.DBName;

                        if (!string.IsNullOrEmpty(sModule))
                        {
                            // The check ignores case through ToLower, so "Licence" or "LICENCE"
                            // also takes the licence path and deactivates the whole licence
                            // instead of one module.
                            if (sModule.ToLower() == "licence")
                            {
                                log.Debug("module is'licence' -> DeactivateLicence");
                                slr = wsw.doDeactivateLicence(project.Projectname, tbEntrykey.Text, dw, project, DBNameX);
                            }
                            else
                            {
                                log.Debug("module is'" + sModule + "' -> DeactivateModule");
                                // The three empty strings fill the worker's extra string
                                // parameters for this page's call.
                                slr = wsw.doDeactivateModule(project.Projectname, sModule, tbEntrykey.Text, String.Empty, String.Empty, String.Empty, dw, project, DBNameX);
                            }
                            // A failing return code goes only to the log. lblError stays hidden,
                            // so the user gets no on-page message for a service-side failure.
                            if (slr.Returncode != service.lpConnConst.lpcNoError)
                            {
                                log.Error("deactivate failed with " + slr.Returncode + ": " + slr.Errormessage);
                            }
                        }
                    }
                    else
                    {
                        log.Error("Objects in DataWorker could not be created");
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("DeactivateModule.Send failed with: ", e);
                // Shows the same generic localized error text whatever the exception was.
                lblError.Text = service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
                lblError.Visible = true;
            }
        }

        /// <summary>
        /// Joins the code column of every grid row with ';' and keeps empty rows in place. For
        /// example, rows "A1B2C3D4", "" and "11112222" give "A1B2C3D4;;11112222", so a code's
        /// position stays tied to its type number.
        /// </summary>
        private string GenerateInstCodeString()
        {
            string sInstCodes = "";

            try
            {
                // The row count comes from the grid itself, not from NumberOfInstCodes. The
                // trailing separator is removed after the loop.
                for (int i = 0; i < ddmbInstCodes_DM.Rows.Count; i++)
                {
                    sInstCodes += ((ddmbRow)ddmbInstCodes_DM.Rows[i]).Values[4].Value;
                    sInstCodes += ";";
                }

                // Get rid of last ';'
                sInstCodes = sInstCodes.Remove(sInstCodes.Length - 1);
            }
            catch (Exception ex)
            {
                // With zero rows, Remove(-1) throws before the assignment and control lands here,
                // so the method returns "". Any exception while reading rows also returns whatever
                // was built so far, with its trailing ';' still in place.
                log.Error("InstCodeString failed with: ", ex);
            }

            return sInstCodes;
        }

        /// <summary>
        /// Fills the entry key, project, module, reseller and customer fields from the database for
        /// one activation id, then rebuilds the code grid. A non-numeric id is logged and ignored,
        /// and no fields change.
        /// </summary>
        private void LoadActivationInformation(string id)
        {
            int iId;
            if (!int.TryParse(id, out iId))
            {
                log.Warn("Invalid activation id " + id);
                return;
            }
            // The id is replaced by the parsed integer's own text before it is put into both
            // queries. For example, " 42" becomes "42".
            id = iId.ToString();

            Domain.Aggregates.ASActivationAggregate asaa = Domain.Services.ASActivationService.getByQuery(service.ASConfiguration.ConnectionString
                                                                , "select * from tblWASActivation where idWASActivation = " + id);

            if (asaa != null)
            {
                if (asaa.Count > 0)
                {
                    // Only the first matching activation row is used.
                    Domain.Entities.ASActivation asa = asaa[0];
                    tbEntrykey.Text = asa.Entrykey;
                    lblProjectTxt.Text = asa.Projectname;
                    lblModuleIDTxt.Text = asa.ModuleID;

                    // Must run after lblProjectTxt is set, because FillInstCodes looks the project
                    // up by that label's text.
                    FillInstCodes();

                    // Selects every customer-info row linked to this activation through the link
                    // table.
                    string sql = "select CI.* from tblCustomerInfo CI " +
                        "inner join tblCustomerInfoWASActivation CIW on CIW.idxCustomerInfo = CI.idCustomerInfo " +
                        "where CIW.idxWASActivation = " + id;

                    Domain.Aggregates.ASCustomerInfoAggregate ciaa = Domain.Services.ASCustomerInfoService.getByQuery(service.ASConfiguration.ConnectionString, sql);

                    if (ciaa != null)
                    {
                        foreach (Domain.Entities.ASCustomerInfo asci in ciaa)
                        {
                            // AddressType 2 fills the reseller and any other value fills the
                            // customer. With several rows of the same kind, the last one read
                            // wins.
                            switch (asci.AddressType)
                            {
                                case 2:
                                    lblResellerTxt.Text = asci.CompanyName;
                                    break;
                                default:
                                    lblCustomerTxt.Text = asci.CompanyName;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        log.Error("Unable to laod customerinfo data for activation id " + id);
                    }
                }
                else
                {
                    log.Warn("No activation data found for id " + id);
                }
            }
            else
            {
                log.Error("Unable to laod activation data for id " + id);
            }
        }

        /// <summary>
        /// Rebuilds the installation-code grid for the project named in lblProjectTxt. Each
        /// configured code number gets one row, whose icons mark whether the code is required,
        /// needed for the reactivation check, or both. When the project is unknown, the grid is
        /// left cleared and nothing is generated.
        /// </summary>
        private void FillInstCodes()
        {
            // Get the source and make all needed information available
            service.WebProject project = service.ASConfiguration.Projects.getProjectByIdOrDesc(lblProjectTxt.Text);
            // Clearing first lets this run on every postback without adding a second set of rows.
            ddmbInstCodes_DM.Clear();

            if (project != null)
            {
                string sHeader;
                // Each branch ends with the same header text, with placeholders {0} and {1}
                // removed; the branches differ only in the reactivation description. When
                // InstCodeTypes is non-empty, the description for CheckInstCodeTypes takes
                // precedence over the MinIdenticalInstcodes one.
                if (project.InstCodeTypes.Count > 0)
                {
                    sHeader = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 249);
                    sHeader = sHeader.Replace("{0}", string.Empty);
                    if (project.CheckInstCodeTypes.Count > 0)
                    {
                        lblReactivationDescription.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 504);
                    }
                    else if (project.MinIdenticalInstcodes > 0)
                        lblReactivationDescription.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 503).Replace("{0}", project.MinIdenticalInstcodes.ToString());
                    sHeader = sHeader.Replace("{1}", string.Empty);
                }
                else if (project.CheckInstCodeTypes.Count > 0)
                {
                    sHeader = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 249);
                    sHeader = sHeader.Replace("{0}", string.Empty);
                    lblReactivationDescription.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 504);
                    sHeader = sHeader.Replace("{1}", string.Empty);
                }
                else if (project.MinIdenticalInstcodes > 0)
                {
                    sHeader = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 249);
                    sHeader = sHeader.Replace("{0}", string.Empty);
                    sHeader = sHeader.Replace("{1}", string.Empty);
                    lblReactivationDescription.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 503).Replace("{0}", project.MinIdenticalInstcodes.ToString());
                }
                else
                {
                    sHeader = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 249);
                    sHeader = sHeader.Replace("{0}", string.Empty);
                    sHeader = sHeader.Replace("{1}", string.Empty);
                }

                ddmbInstCodes_DM.HeaderText = sHeader;
                ddmbInstCodes_DM.HeaderStyle = "text-decoration: underline;";
                ddmbInstCodes_DM.TableStyle = "border: solid 1px #aaaaaa; width: 335px !important;";
                // The fifth column, "code", is the editable one, limited to 8 characters by its
                // attribute. Reads of Values[4] elsewhere depend on this column order.
                ddmbInstCodes_DM.AddColumn("required", "5px", 2, string.Empty, string.Empty);
                ddmbInstCodes_DM.AddColumn("react", "5px", 2, string.Empty, string.Empty);
                ddmbInstCodes_DM.AddColumn("type", "20px", 0, string.Empty, string.Empty);
                ddmbInstCodes_DM.AddColumn("desc", "150px", 0, string.Empty, string.Empty);
                ddmbInstCodes_DM.AddColumn("code", "150px", 1, "margin-right: 2px;", "maxlength=\"8\"");

                int iType = 0;
                // Rows are numbered from 1, matching the type numbers stored in InstCodeTypes and
                // CheckInstCodeTypes. Row i therefore sits at grid index i - 1.
                for (int i = 1; i <= service.ASConfiguration.NumberOfInstCodes; i++)
                {
                    // iType ends as 0 for neither list, 1 for InstCodeTypes only, 2 for
                    // CheckInstCodeTypes only, or 3 for both. For example, type 2 appearing in
                    // both lists gives 3.
                    iType = 0;

                    // Without reactivation allowed, the lists are not consulted and every row gets
                    // two blank images.
                    if (project.AllowReactivation)
                    {
                        for (int j = 0; j < project.InstCodeTypes.Count; j++)
                        {
                            if (i == Convert.ToInt32(project.InstCodeTypes[j]))
                            {
                                iType = 1;
                                break;
                            }
                        }

                        for (int j = 0; j < project.CheckInstCodeTypes.Count; j++)
                        {
                            if (i == Convert.ToInt32(project.CheckInstCodeTypes[j]))
                            {
                                if (iType == 0)
                                {
                                    iType = 2;
                                }
                                else
                                {
                                    iType = 3;
                                }
                                break;
                            }
                        }

                        if (iType == 1)
                        {
                            // The row description is text id 2550 + i; for example, row 3 uses id
                            // 2553.
                            ddmbInstCodes_DM.AddRow(new string[] { "pagecontent/img/required.jpg", "pagecontent/img/pseudo.png", i.ToString(), Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (2550 + i)), string.Empty });
                        }
                        else if (iType == 2)
                        {
                            ddmbInstCodes_DM.AddRow(new string[] { "pagecontent/img/pseudo.png", "pagecontent/img/required4check.jpg", i.ToString(), Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (2550 + i)), string.Empty });
                        }
                        else if (iType == 3)
                        {
                            ddmbInstCodes_DM.AddRow(new string[] { "pagecontent/img/required.jpg", "pagecontent/img/required4check.jpg", i.ToString(), Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (2550 + i)), string.Empty });
                        }
                        else
                        {
                            ddmbInstCodes_DM.AddRow(new string[] { "pagecontent/img/pseudo.png", "pagecontent/img/pseudo.png", i.ToString(), Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (2550 + i)), string.Empty });
                        }
                    }
                    else
                    {
                        ddmbInstCodes_DM.AddRow(new string[] { "pagecontent/img/pseudo.png", "pagecontent/img/pseudo.png", i.ToString(), Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, (2550 + i)), string.Empty });
                    }
                }
                // Turns the header, columns and rows collected above into the grid's output.
                ddmbInstCodes_DM.GenerateMultiBox(); // No returncode available
            }
            else
            {
                log.Error("Project not found in configuration!");
            }
        }

        /// <summary>
        /// Sets every caption in the page language.
        /// </summary>
        private void FillLabels()
        {
            log.Debug("DeactivateModule.FillLabels called");
            lblHeader.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
            lblModuleID.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 46);
            lblProjectname.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 85);
            lblEntrykey.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 173);
            lblSubHeader.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 538);
            lblSave.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 256);
            lblCancel.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
            lblInformation.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 540);
            lblCustomer.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 481);
            // Builds the validator message from lblEntrykey's text with colons removed, so this
            // line has to follow the assignment of lblEntrykey.
            rfvEntrykey.ErrorMessage = service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblEntrykey.Text.Replace(":", string.Empty));
            lblInstCode.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 141);
            lblReseller.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 492);            
            lblKeyHeader.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 495);
            // The key header text is set but hidden when the labels are filled.
            lblKeyHeader.Visible = false;
            lblInstCodeDescription.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 500);
            lblToken.Text = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 542);
        }

        /// <summary>
        /// Runs the checks in order: project, entry key, token, then installation codes. Each later
        /// check runs only while no error has been found, so only the first error shows in
        /// lblError. It returns false exactly when an error text was produced.
        /// </summary>
        private bool CheckInput()
        {
            log.Debug("DeactivateModule.CheckInput called");
            bool bRet = true;
            string sError = "";

            // Normalizes the entry key before CheckEntryKey and Send read it.
            tbEntrykey.Text = MelriRa.LPWebFrontend.ValidateString(tbEntrykey.Text);

            if (String.IsNullOrEmpty(sError))
            {
                sError = CheckProjectname();
            }

            if (String.IsNullOrEmpty(sError))
            {
                sError = CheckEntryKey();
            }

            if (String.IsNullOrEmpty(sError))
            {
                sError = CheckToken();
            }
            
            if (String.IsNullOrEmpty(sError))
            {
                sError = CheckInstCode();
            }

            if (!String.IsNullOrEmpty(sError))
            {
                bRet = false;
                lblError.Text = sError;
                lblError.Visible = true;
            }
            return bRet;
        }

        /// <summary>
        /// Returns a localized "specify field" message naming the token caption when the box is
        /// empty, otherwise "".
        /// </summary>
        private string CheckToken()
        {
            log.Debug("DeactivateModule.CheckToken called");
            if (string.IsNullOrEmpty(tbToken.Text))
            {
                return service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblToken.Text.Replace(":", string.Empty));
            }
            return "";
        }

        /// <summary>
        /// Compares against "" exactly, after ValidateString has already normalized the text in
        /// CheckInput.
        /// </summary>
        private string CheckEntryKey()
        {
            log.Debug("DeactivateModule.CheckEntryKey called");
            if (tbEntrykey.Text == "")
            {
                return service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblEntrykey.Text.Replace(":", string.Empty));
            }
            return "";
        }

        /// <summary>
        /// Checks the code grid against the project rules and returns the first error text, or "".
        /// Any exception, including a grid with fewer rows than NumberOfInstCodes, is logged and
        /// turned into a generic "wrong type" message.
        /// </summary>
        private string CheckInstCode()
        {
            log.Debug("DeactivateModule.CheckInstCode called");

            service.WebProject wp;
            string sError = "";
            string sInfo = "";
            int iFilledInstCodes = 0;
            int iFoundInstCodes = 0;

            try
            {
                // Check if each instcode has correct format 
                for (int i = 0; i < service.ASConfiguration.NumberOfInstCodes; i++)
                {
                    // Counts non-empty codes for the minimum-count rule below and checks the
                    // format of each one.
                    if (((ddmbRow)ddmbInstCodes_DM.Rows[i]).Values[4].Value != "")
                    {
                        iFilledInstCodes += 1;
                        if (!LPWebFrontend.IsValidInstCode(((ddmbRow)ddmbInstCodes_DM.Rows[i]).Values[4].Value))
                        {
                            // Names the failing position from 1. For example, an invalid third
                            // code reports "(3)", and the loop stops at the first bad code.
                            sError = service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type.and.length", Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 167) + " (" + (i + 1).ToString() + ")", Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 258), "8");
                            break;
                        }
                    }
                }

                // Check if correct number of instcodes match with projectsetting
                if (sError == "")
                {
                    // Looked up again by the project label text, as in FillInstCodes.
                    wp = service.ASConfiguration.Projects.getProjectByIdOrDesc(lblProjectTxt.Text);
                    if (wp.AllowReactivation)
                    {
                        if (wp.InstCodeTypes.Count > 0)
                        {
                            iFoundInstCodes = 0;
                            for (int i = 0; i < wp.InstCodeTypes.Count; i++)
                            {
                                // A type number maps to grid index type - 1; for example, type 4
                                // reads row 3.
                                if (((ddmbRow)ddmbInstCodes_DM.Rows[Convert.ToInt32(wp.InstCodeTypes[i]) - 1]).Values[4].Value == "")
                                {
                                    iFoundInstCodes++;
                                }
                            }

                            // Fails only when every listed required code is empty. For example,
                            // with types 1 and 3 and both rows blank, the message is text 484
                            // followed by " 1, 3"; filling either one passes.
                            if (iFoundInstCodes == wp.InstCodeTypes.Count)
                            {
                                for (int i = 0; i < wp.InstCodeTypes.Count; i++)
                                {
                                    if (sInfo != "")
                                    {
                                        sInfo += ", ";
                                    }
                                    sInfo += wp.InstCodeTypes[i];
                                }
                                sError = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 484) + " " + sInfo;
                            }
                        }
                        else if (wp.CheckInstCodeTypes.Count > 0)
                        {
                            for (int i = 0; i < wp.CheckInstCodeTypes.Count; i++)
                            {
                                // Unlike the required list, any single empty code from this list
                                // fails. With types 2 and 4 listed and row 2 blank, the message is
                                // text 367 followed by " (Codes 2, 4)".
                                if (((ddmbRow)ddmbInstCodes_DM.Rows[System.Convert.ToInt32(wp.CheckInstCodeTypes[i]) - 1]).Values[4].Value == "")
                                {
                                    for (int j = 0; j < wp.CheckInstCodeTypes.Count; j++)
                                    {
                                        if (sInfo != "")
                                        {
                                            sInfo += ", ";
                                        }
                                        sInfo += wp.CheckInstCodeTypes[j];
                                    }
                                    // A comma in the list means more than one type, which selects
                                    // the plural wording.
                                    if (sInfo.IndexOf(",") != -1)
                                    {
                                        sInfo = " (Codes " + sInfo + ")";
                                    }
                                    else
                                    {
                                        sInfo = " (Code " + sInfo + ")";
                                    }
                                    sError = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 367) + sInfo;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Needs at least MinIdenticalInstcodes filled codes. For example, a
                            // minimum of 3 with 2 filled gives text 367 followed by " (3 codes)",
                            // and a minimum of 1 uses "code".
                            if (wp.MinIdenticalInstcodes > iFilledInstCodes)
                            {
                                if (wp.MinIdenticalInstcodes > 1)
                                {
                                    sInfo = " (" + wp.MinIdenticalInstcodes.ToString() + " codes)";
                                }
                                else
                                {
                                    sInfo = " (" + wp.MinIdenticalInstcodes.ToString() + " code)";
                                }

                                sError = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 367) + sInfo;
                            }
                        }
                    }
                    else
                    {
                        // Without reactivation, only the required-type rule applies, with the same
                        // "all empty" test as above.
                        if (wp.InstCodeTypes.Count > 0)
                        {
                            iFoundInstCodes = 0;
                            for (int i = 0; i < wp.InstCodeTypes.Count; i++)
                            {
                                if (((ddmbRow)ddmbInstCodes_DM.Rows[Convert.ToInt32(wp.InstCodeTypes[i]) - 1]).Values[4].Value == "")
                                {
                                    iFoundInstCodes++;
                                }
                            }

                            if (iFoundInstCodes == wp.InstCodeTypes.Count)
                            {
                                for (int i = 0; i < wp.InstCodeTypes.Count; i++)
                                {
                                    if (sInfo != "")
                                    {
                                        sInfo += ", ";
                                    }
                                    sInfo += wp.InstCodeTypes[i];
                                }
                                sError = Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 484) + " " + sInfo;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("DeactivateModule.CheckInstCode causes an exception: ", e);
                sError = service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lblInstCode.Text.Replace(":", string.Empty), Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 258));
            }
            return sError;
        }

        /// <summary>
        /// Fails when the project label is empty, which happens when no activation record was
        /// loaded.
        /// </summary>
        private string CheckProjectname()
        {
            log.Debug("DeactivateModule.CheckProjectname called");
            if (String.IsNullOrEmpty(lblProjectTxt.Text))
            {
                return service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblProjectname.Text.Replace(":", string.Empty));
            }
            return "";
        }
        #endregion EVENTS

        #region -- EventHandlers ---

        #region Page_Load
        /// <summary>
        /// Entry point of every request. It checks the user, then either fills the page for a first
        /// visit or reloads the record and handles the master page's button action on a postback.
        /// Invalid users are redirected to the start page with an access-denied flag.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Registers the page type with AjaxPro so that client script can call PrepareLookup
            // and GetLookupResult.
            AjaxPro.Utility.RegisterTypeForAjax(typeof(DeactivateModule));
            // Must come first, because the validity check and every label and text lookup read
            // lpwebfrontend.
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

            // Hides and resets messages at the start of each request, so only errors raised during
            // this request are shown.
            lblError.Visible = false;
            lblInfo.Visible = false;
            lblError.Text = "";
            bool bValidUser = true;

            bValidUser = IsUserValid(lpwebfrontend, "tls");
            log.Info("DeactivateModule.aspx");

            if (bValidUser)
            {
                Master.Theme = 2;
                Session["ShowLPWASSidebar"] = "true";
                if (!Page.IsPostBack)
                {
                    FillLabels();
                    // Request.Params searches the query string, form, cookies and server
                    // variables, so the id may come from any of them.
                    object oIdWasActivation = Request.Params["idWasActivation"];
                    if (oIdWasActivation != null)
                    {
                        if (!string.IsNullOrEmpty(oIdWasActivation.ToString()))
                        {
                            LoadActivationInformation(oIdWasActivation.ToString());
                        }
                    }
                }
                else
                {
                    lblKeys.Text = "";
                    // The record is reloaded before the button dispatch, so the project, module
                    // and entry-key fields and the rebuilt grid are in place before Send or
                    // CheckInput reads them.
                    if (!string.IsNullOrEmpty(hfIdWASActivation.Value))
                    {
                        LoadActivationInformation(hfIdWASActivation.Value);
                    }

                    // Buttons on the master page report their action as a string in BtnAction;
                    // "save" and "cancel" are routed to the handlers below, and any other value is
                    // ignored.
                    switch (Master.BtnAction)
                    {
                        case "save":
                            lbSave_Click(sender, e);
                            break;

                        case "cancel":
                            lbCancel_Click(sender, e);
                            break;
                    }
                    // Cleared after dispatch so the same action is not handled again on a later
                    // postback.
                    Master.BtnAction = string.Empty;
                }
            }
            else
            {
                log.Debug("Access Denied!");
                Response.Redirect("Start.aspx?access=denied");
            }
        }
        #endregion

        #region lbSave_Click
        /// <summary>
        /// Runs Send at most once per page instance, even if this handler is reached more than once
        /// in the same request, for example from the BtnAction dispatch and from a control event.
        /// </summary>
        protected void lbSave_Click(object sender, EventArgs e)
        {
            log.Debug("DeactivateModule.Send called");

            if (iRequestCount == 0)
            {
                Send();
                iRequestCount += 1;
            }
        }
        #endregion

        #region lbCancel_Click
        /// <summary>
        /// Leaves the page without sending anything.
        /// </summary>
        protected void lbCancel_Click(object sender, EventArgs e)
        {
            log.Debug("DeactivateModule.Cancel called");
            Response.Redirect("Start.aspx");
        }
        #endregion
        #endregion

        #region Lookup

        #region PrepareLookup
        /// <summary>
        /// Client-callable through AjaxPro. It needs session write access, because it hands the
        /// Session to clLookup.PrepareLookup together with the field name.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public void PrepareLookup(string field)
        {
            MelriRa.clLookup.PrepareLookup(field, string.Empty, string.Empty, string.Empty, Session, 2);
        }
        #endregion

        #region GetLookupResult
        /// <summary>
        /// Client-callable through AjaxPro with read-only session access. It returns the lookup
        /// result that HandleCustomerLookupResult builds for the given field from the Session.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.Read)]
        public string GetLookupResult(string field)
        {
            return MelriRa.LPWebFrontend.HandleCustomerLookupResult(Session, field);
        }
        #endregion
        #endregion
    }
}
