/*
 * Holds customer contact data sent for a project, validates it and merges it into a stored
 * customer record. checkCustomerinfo rejects an empty or unknown project name, can check the
 * ticket, returns the project's customer-info mapping through citype and trims some fields in
 * place, so running it first means saveCustomerInfo sees the trimmed values. saveCustomerInfo
 * picks a target record from the aggregate by e-mail or creates one. It copies over each field
 * group that carries data and saves the record through the service. Both methods return
 * lpConnConst.lpcNoError on success and a numeric code otherwise.
 */
using log4net;
using System;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using PelteLinMySQL.NET;
using SelvaLix.Domain.Aggregates;

namespace SelvaLix.service
{
    public class LPCustomerinfo
    {
        /// <summary>
        /// Every string field starts as an empty string and every newsletter flag as false. Setters
        /// accept null, which checkCustomerinfo tolerates through ?? and saveCustomerInfo treats as
        /// empty through String.IsNullOrEmpty.
        /// </summary>
        private string sProjectname = "";
        public string Projectname
        {
            get { return sProjectname; }
            set { sProjectname = value; }
        }
        private string sEntryKey = "";
        public string EntryKey
        {
            get { return sEntryKey; }
            set { sEntryKey = value; }
        }
        private string sTicket = "";
        public string Ticket
        {
            get { return sTicket; }
            set { sTicket = value; }
        }
        private string sCompanyName = "";
        public string CompanyName
        {
            get { return sCompanyName; }
            set { sCompanyName = value; }
        }
        private string sFirstName = "";
        public string FirstName
        {
            get { return sFirstName; }
            set { sFirstName = value; }
        }
        private string sLastName = "";
        public string LastName
        {
            get { return sLastName; }
            set { sLastName = value; }
        }
        private string sSalutation = "";
        public string Salutation
        {
            get { return sSalutation; }
            set { sSalutation = value; }
        }
        private string sAcademicTitle = "";
        public string AcademicTitle
        {
            get { return sAcademicTitle; }
            set { sAcademicTitle = value; }
        }
        private string sJobTitle = "";
        public string JobTitle
        {
            get { return sJobTitle; }
            set { sJobTitle = value; }
        }
        private string sStreetAddress1 = "";
        public string StreetAddress1
        {
            get { return sStreetAddress1; }
            set { sStreetAddress1 = value; }
        }
        private string sStreetAddress2 = "";
        public string StreetAddress2
        {
            get { return sStreetAddress2; }
            set { sStreetAddress2 = value; }
        }
        private string sZIP = "";
        public string ZIP
        {
            get { return sZIP; }
            set { sZIP = value; }
        }
        private string sCity = "";
        public string City
        {
            get { return sCity; }
            set { sCity = value; }
        }
        private string sState = "";
        public string State
        {
            get { return sState; }
            set { sState = value; }
        }
        private string sCountry = "";
        public string Country
        {
            get { return sCountry; }
            set { sCountry = value; }
        }
        private string sPhone1 = "";
        public string Phone1
        {
            get { return sPhone1; }
            set { sPhone1 = value; }
        }
        private string sPhone2 = "";
        public string Phone2
        {
            get { return sPhone2; }
            set { sPhone2 = value; }
        }
        private string sEMail = "";
        public string EMail
        {
            get { return sEMail; }
            set { sEMail = value; }
        }
        private string sLanguage = "";
        public string Language
        {
            get { return sLanguage; }
            set { sLanguage = value; }
        }
        private string sWebAddress = "";
        public string WebAddress
        {
            get { return sWebAddress; }
            set { sWebAddress = value; }
        }
        private bool bNewsletter1 = false;
        public bool Newsletter1
        {
            get { return bNewsletter1; }
            set { bNewsletter1 = value; }
        }
        private bool bNewsletter2 = false;
        public bool Newsletter2
        {
            get { return bNewsletter2; }
            set { bNewsletter2 = value; }
        }
        private bool bNewsletter3 = false;
        public bool Newsletter3
        {
            get { return bNewsletter3; }
            set { bNewsletter3 = value; }
        }
        private bool bNewsletter4 = false;
        public bool Newsletter4
        {
            get { return bNewsletter4; }
            set { bNewsletter4 = value; }
        }
        private string sCustomer1 = "";
        public string Customer1
        {
            get { return sCustomer1; }
            set { sCustomer1 = value; }
        }
        private string sCustomer2 = "";
        public string Customer2
        {
            get { return sCustomer2; }
            set { sCustomer2 = value; }
        }

        public LPCustomerinfo()
        {
        }
        #region check and safe
        /// <summary>
        /// Runs three stages, and each runs only if the previous one left retv at lpcNoError, so
        /// the first failure's code is returned: 3006 for an empty Projectname, 3011 when
        /// findProject finds no match and 3014 when the ticket check fails. citype is written only
        /// when the project is found and, with checkTicket set, the ticket passes; on any failure
        /// it keeps the caller's value.
        /// </summary>
        public int checkCustomerinfo(WebProjects webprojs, ref int citype, bool checkTicket)
        {
            int retv = lpConnConst.lpcNoError;
            log.Debug("called checkCustomerinfo...");
            if (retv == lpConnConst.lpcNoError)
            {
                if (String.IsNullOrEmpty(this.Projectname))
                {
                    log.Info(String.Format("Projectname is empty"));
                    retv = 3006;
                }
            }
            if (retv == lpConnConst.lpcNoError)
            {
                // findProject compares names exactly and case-sensitively, and here it uses
                // Projectname as passed, before the trimming further down.
                WebProject proj = webprojs.findProject(this.Projectname);
                if (proj == null)
                {
                    log.Warn("Projectname '" + this.Projectname + "' could not be found in config");
                    retv = 3011;
                }
                else
                {
                    if (checkTicket)
                    {
                        // The ticket is checked with a fixed key string and the project's
                        // TicketValidMinutes; with checkTicket false the check is skipped and
                        // citype is set directly.
                        if (!SWUtil.isTicketValid(this.Ticket, "CHANGE_ME_TICKET_KEY", proj.TicketValidMinutes))
                        {
                            log.Warn("Ticket in SendCustomerinfo is invalid");
                            retv = 3014;
                        }
                        else
                        {
                            citype = proj.CustomerInfoMapping;
                        }
                    }else
                    {
                        citype = proj.CustomerInfoMapping;
                    }
                }
            }
            if (retv == lpConnConst.lpcNoError)
            {
                // Each field is compared with its trimmed form, with null treated as empty, so a
                // null field stays null and Trim is only called on a non-null value. Only these
                // four fields are trimmed, and only after every check has passed.
                if ((this.EntryKey ?? "") != (this.EntryKey ?? "").Trim())
                {
                    this.EntryKey = this.EntryKey.Trim();
                    log.Debug(String.Format("Key has to be trimmed to {0}", this.EntryKey));
                }
                if ((this.CompanyName ?? "") != (this.CompanyName ?? "").Trim())
                {
                    this.CompanyName = this.CompanyName.Trim();
                    log.Debug(String.Format("CompanyName has to be trimmed to {0}", this.CompanyName));
                }
                if ((this.EMail ?? "") != (this.EMail ?? "").Trim())
                {
                    this.EMail = this.EMail.Trim();
                    log.Debug(String.Format("EMail has to be trimmed to {0}", this.EMail));
                }
                if ((this.Projectname ?? "") != (this.Projectname ?? "").Trim())
                {
                    this.Projectname = this.Projectname.Trim();
                    log.Debug(String.Format("Projectname has to be trimmed to {0}", this.Projectname));
                }
            }
            return retv;
        }
        /// <summary>
        /// Returns lpcNoError when cisvc.Save reports true, 3008 when it reports false and 3999 if
        /// any step throws. cis is changed in place: a new record is appended to it when no
        /// suitable one exists.
        /// </summary>
        public int saveCustomerInfo(ASCustomerInfoService cisvc, ASCustomerInfoAggregate cis)
        {
            int retv = 3999;
            log.Debug("called saveCustomerInfo()...");

            try
            {
                ASCustomerInfo ci;
                bool bNewOne = false;
                // The first record whose eMail equals this.EMail ignoring case wins and ends the
                // loop; failing that, the first record with an empty eMail is used. Example: with
                // records [empty, a@x, b@x] and EMail "B@X", the empty record is taken first and
                // then replaced by b@x when the loop reaches it.
                if (cis.Count > 0)
                {
                    ci = null;
                    foreach (ASCustomerInfo c1 in cis)
                    {
                        if (!String.IsNullOrEmpty(c1.eMail) && !String.IsNullOrEmpty(this.EMail))
                        {
                            if (c1.eMail.ToLower() == this.EMail.ToLower())
                            {
                                ci = c1;
                                break;
                            }
                        }
                        if(String.IsNullOrEmpty(c1.eMail))
                        {
                            if (ci == null)
                            {
                                ci = c1;
                            }
                        }
                    }
                    // With no match and no record lacking an e-mail, a new record with a fixed
                    // CreatedBy value is appended, and bNewOne makes every field group below be
                    // copied even when empty.
                    if (ci == null)
                    {
                        ci = new ASCustomerInfo();
                        ci.CreatedBy = "licprotector";
                        cis.Add(ci);
                        bNewOne = true;
                    }
                    else
                    {
                        ci.ModifiedBy = "licprotector";
                    }
                }
                else
                {
                    ci = new ASCustomerInfo();
                    ci.CreatedBy = "licprotector";
                    cis.Add(ci);
                    bNewOne = true;
                }

                // Unlike the other groups, CompanyName ignores bNewOne and is written only when
                // the incoming value is non-empty.
                if (!String.IsNullOrEmpty(this.CompanyName))
                {
                    ci.CompanyName = this.CompanyName;
                }

                // sameName is true only when both last names are non-empty and equal ignoring
                // case. In that case each of the five name fields is overwritten only by a
                // non-empty value. Otherwise, when a first or last name arrives or the record is
                // new, all five are replaced together, so empty incoming titles clear the stored
                // ones. Example: stored "Abc" and incoming "ABC" with an empty JobTitle keeps the
                // stored JobTitle, while incoming "Xyz" with an empty JobTitle clears it.
                bool sameName = false;
                if (!String.IsNullOrEmpty(this.LastName) && !String.IsNullOrEmpty(ci.LastName))
                {
                    if (this.LastName.ToLower() == ci.LastName.ToLower())
                    {
                        sameName = true;
                    }
                }
                if (sameName)
                {
                    if (!String.IsNullOrEmpty(this.FirstName))
                    {
                        ci.FirstName = this.FirstName;
                    }
                    if (!String.IsNullOrEmpty(this.LastName))
                    {
                        ci.LastName = this.LastName;
                    }
                    if (!String.IsNullOrEmpty(this.Salutation))
                    {
                        ci.Salutation = this.Salutation;
                    }
                    if (!String.IsNullOrEmpty(this.AcademicTitle))
                    {
                        ci.AcademicTitle = this.AcademicTitle;
                    }
                    if (!String.IsNullOrEmpty(this.JobTitle))
                    {
                        ci.JobTitle = this.JobTitle;
                    }
                }
                else
                {
                    if (!String.IsNullOrEmpty(this.LastName) || !String.IsNullOrEmpty(this.FirstName) || bNewOne)
                    {
                        ci.FirstName = this.FirstName;
                        ci.LastName = this.LastName;
                        ci.Salutation = this.Salutation;
                        ci.AcademicTitle = this.AcademicTitle;
                        ci.JobTitle = this.JobTitle;
                    }
                }

                // Address fields move as one group, triggered by a non-empty StreetAddress1 or
                // City, so an empty StreetAddress2, ZIP or State then overwrites the stored value.
                if (!String.IsNullOrEmpty(this.StreetAddress1) || !String.IsNullOrEmpty(this.City) || bNewOne)
                {
                    ci.StreetAddress1 = this.StreetAddress1;
                    ci.StreetAddress2 = this.StreetAddress2;
                    ci.ZIP = this.ZIP;
                    ci.City = this.City;
                    ci.State = this.State;
                }
                if (!String.IsNullOrEmpty(this.Country) || bNewOne)
                {
                    ci.Country = this.Country;
                }
                if (!String.IsNullOrEmpty(this.Phone1) || !String.IsNullOrEmpty(this.Phone2) || bNewOne)
                {
                    ci.Phone1 = this.Phone1;
                    ci.Phone2 = this.Phone2;
                }
                if (!String.IsNullOrEmpty(this.EMail) || bNewOne)
                {
                    ci.eMail = this.EMail;
                }
                if (!String.IsNullOrEmpty(this.Language) || bNewOne)
                {
                    ci.Language = this.Language;
                }
                if (!String.IsNullOrEmpty(this.WebAddress) || bNewOne)
                {
                    ci.WebAddress = this.WebAddress;
                }
                // The newsletter flags are always overwritten, whatever state the record is in.
                ci.Newsletter1 = this.Newsletter1;
                ci.Newsletter2 = this.Newsletter2;
                ci.Newsletter3 = this.Newsletter3;
                ci.Newsletter4 = this.Newsletter4;
                // Customer1 is passed to SWUtil.getStrUpTo and SWUtil.getStrFrom with the marker
                // "$$$#$x". The results go to CustomerNumber and Customer1, with String.Empty and
                // the unchanged Customer1 as the third arguments.
                if (!String.IsNullOrEmpty(this.Customer1) || !String.IsNullOrEmpty(this.Customer2) || bNewOne)
                {
                    ci.CustomerNumber = SWUtil.getStrUpTo(this.Customer1, "$$$#$x", String.Empty);
                    ci.Customer1 = SWUtil.getStrFrom(this.Customer1, "$$$#$x", this.Customer1);
                    ci.Customer2 = this.Customer2;
                }
                // EntryKey and Projectname are always overwritten, and AddressType is always set
                // to 1.
                ci.EntryKey = this.EntryKey;
                ci.Projectname = this.Projectname;
                ci.AddressType = 1;
                bool bResult = cisvc.Save( ci, null);
                if (!bResult)
                {
                    log.Error("Customerinfo could not be stored.");
                    retv = 3008;
                }
                else
                {
                    retv = lpConnConst.lpcNoError;
                }
            }
            catch (System.Exception ex)
            {
                log.Error("saveCustomerinfo failed", ex);
                retv = 3999;
            }
            return retv;
        }
        #endregion
        // log
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
