/*
 * Wraps one incoming request. The parameter set passed to the constructor is read through
 * token-keyed getters. A result set built from the same control type and RPW collects the reply,
 * which getResultString packs into text. Every getParamByToken and getResultByToken overload
 * returns its default when the token is missing or the lookup throws, so callers never see an
 * exception from them. Derived call classes add their own tokens and use fillAdvRequest to copy
 * the request into an LPAdvRequest.
 */
using PelteLin;
using PelteLinMySQL.NET;
using System;
using System.Reflection;

namespace SelvaLix.service
{
    public class CallBase
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Request parameters. The code treats a null from the indexer as an absent token.
        /// </summary>
        public ASRPs asrps = null;

        /// <summary>
        /// Reply parameters, created fresh for each call in the constructor.
        /// </summary>
        public ASRRs asrrs = null;


        public CallBase(ASRPs myASRPs)
        {
            asrps = myASRPs;

            // The result set takes ControlType and RPW from the request, so myASRPs must not be
            // null here.
            asrrs = new ASRRs(myASRPs.ControlType, myASRPs.RPW);

        }

        #region ASRPs - alle Parameter der ASXX

        public string Projectname
        {
            get { return getParamByToken("PN", string.Empty); }
        }

        public string LicFileID
        {
            get { return getParamByToken("LID", string.Empty); }
        }

        /// <summary>
        /// Returns 0 when LFV is missing; 0 is also the fallback for the conversion. fillAdvRequest
        /// reads the same token with -1 as its default instead.
        /// </summary>
        public int LicFileVersion
        {
            get { return getParamByToken("LFV", 0); }
        }

        public string LPType
        {
            get { return getParamByToken("LPT", string.Empty); }
        }

        public string LPVersion
        {
            get { return getParamByToken("LPV", string.Empty); }
        }

        /// <summary>
        /// DateTime.MinValue means not set. The DateTime overload maps both a missing token and a
        /// parse result of MinValue to the default.
        /// </summary>
        public DateTime LicFileDate
        {
            get { return getParamByToken("LFD", DateTime.MinValue); }
        }

        public string SystemID
        {
            get
            {
                // SID is decoded according to the request's control type. On Mac, a key derived
                // from the project password alone is tried first. Only if that gives an empty
                // string is a second key, derived from the password and the ticket timestamp,
                // tried. Windows uses one key from the password and timestamp. AndroidX, and any
                // control type without a case, return an empty string.
                ASRP par = asrps["SID"];
                string dummy = "";
                if (par != null)
                {
                    switch (asrps.ControlType)
                    {
                        case (int)EnumControltype.ct_Mac:
                            #region Dekodieren auf dem MAC (ECM_MachineID)

                            dummy = LPUtils.decodeStringForMac(par.ValueString, LPUtils.getMacPw3(asrps.ProjectPassword));

                            if (string.IsNullOrEmpty(dummy))
                            {
                                dummy = LPUtils.decodeStringForMac(par.ValueString, LPUtils.getMacPw8(asrps.ProjectPassword, asrps.TicketTSinUTC));
                            }

                            #endregion
                            break;
                        case (int)EnumControltype.ct_Win:
                            #region Dekodieren auf dem Windows (ECW_SID2011)
                            dummy = LPUtils.decodeStringForWin(par.ValueString, LPUtils.getWinPw8(asrps.ProjectPassword, asrps.TicketTSinUTC));
                            #endregion
                            break;
                        case (int)EnumControltype.ct_AndroidX:
                            break;
                    }
                }
                else
                {
                    // A missing SID is only a warning; the property returns an empty string.
                    log.Warn("SystemID does not exist in Params! (Old version?)");
                    dummy = "";
                }
                return dummy;
            }
        }

        public string EMailAdr
        {
            get { return getParamByToken("EM", string.Empty); }
        }

        public string Customername
        {
            get { return getParamByToken("CN", string.Empty); }
        }

        public string EntryKey
        {
            get { return getParamByToken("EK", string.Empty); }
        }

        public string OEMName
        {
            get { return getParamByToken("ON", string.Empty); }
        }

        public string InstCodes
        {
            get { return getParamByToken("IC", string.Empty); }
        }

        public int RunNo
        {
            get { return getParamByToken("RN", 0); }
        }

        public string ModuleID
        {
            get { return getParamByToken("MID", string.Empty); }
        }

        public string Domain
        {
            get { return getParamByToken("DM", string.Empty); }
        }

        public string Hostname
        {
            get { return getParamByToken("HN", string.Empty); }
        }

        public string Username
        {
            get { return getParamByToken("UN", string.Empty); }
        }

        public string OS
        {
            get { return getParamByToken("OS", string.Empty); }
        }

        public string Reseller
        {
            get { return getParamByToken("RS", string.Empty); }
        }

        public string AppVersion
        {
            get { return getParamByToken("AV", string.Empty); }
        }

        public string LicData
        {
            get { return getParamByToken("LD", string.Empty); }
        }

        public string LVSName
        {
            get { return getParamByToken("LVS", string.Empty); }
        }

        public string LVSCode
        {
            get { return getParamByToken("LVC", string.Empty); }
        }

        #endregion


        #region ASRRs - Ergebnisparameter

        /// <summary>
        /// Returncode, ReturnMessage and Ack read and write the result set directly, so whatever is
        /// set here appears in getResultString.
        /// </summary>
        public int Returncode
        {
            get
            {
                return asrrs.Returncode;
            }
            set
            {
                asrrs.Returncode = value;
            }
        }

        public string ReturnMessage
        {
            get
            {
                return asrrs.Message;
            }
            set
            {
                asrrs.Message = value;
            }
        }

        public int Ack
        {
            get
            {
                return asrrs.Ack;
            }
            set
            {
                asrrs.Ack = value;
            }
        }

        /// <summary>
        /// Serialises the whole result set, including values set through setResultByToken, with
        /// packResult.
        /// </summary>
        public string getResultString()
        {
            return asrrs.packResult();
        }
        #endregion

        #region Params helper-Funktionen
        public string getParamByToken(string tok, string def)
        {
            // Every overload follows the same pattern. It starts from def, replaces it only when
            // the token exists, and falls back to def after logging any exception.
            string back = def;
            try
            {
                ASRP par = asrps[tok];
                if (par != null)
                {
                    back = par.ValueString;
                }
                else
                {
                    back = def;
                }
            }
            catch (Exception e)
            {
                log.Error("Error getting param by token " + tok, e);
                back = def;
            }
            return back;
        }

        public int getParamByToken(string tok, int def)
        {
            int back = def;
            try
            {
                ASRP par = asrps[tok];
                if (par != null)
                {
                    // def also serves as the fallback passed to strToIntDef, so an unconvertible
                    // value does not turn into some other number.
                    back = SWUtil.strToIntDef(par.ValueString, def);
                }
                else
                {
                    back = def;
                }
            }
            catch (Exception e)
            {
                log.Error("Error getting param by token " + tok, e);
                back = def;
            }
            return back;
        }

        public DateTime getParamByToken(string tok, DateTime def)
        {
            DateTime back = def;
            try
            {
                ASRP par = asrps[tok];
                if (par != null)
                {
                    // A conversion result of DateTime.MinValue is treated as a failed parse and
                    // replaced by def.
                    back = SWUtil.getDateTimeFromISOString(par.ValueString);
                    if (back == DateTime.MinValue)
                    { 
                        back = def;
                    }
                }
                else
                {
                    back = def;
                }
            }
            catch (Exception e)
            {
                log.Error("Error getting param by token " + tok, e);
                back = def;
            }
            return back;
        }

        public bool getParamByToken(string tok, bool def)
        {
            bool back = def;
            try
            {
                ASRP par = asrps[tok];
                if (par != null)
                {
                    // When the token is present, def plays no part: the result is whatever
                    // isStrYes makes of the value.
                    back = SWUtil.isStrYes(par.ValueString);
                }
                else
                {
                    back = def;
                }
            }
            catch (Exception e)
            {
                log.Error("Error getting param by token " + tok, e);
                back = def;
            }
            return back;
        }

        public string getResultByToken(string tok, string def)
        {
            string back = def;
            try
            {
                ASRR par = asrrs[tok];
                if (par != null)
                {
                    back = par.ValueString;
                }
                else
                {
                    back = def;
                }
            }
            catch (Exception e)
            {
                log.Error("Error getting result by token " + tok, e);
                back = def;
            }
            return back;
        }

        /// <summary>
        /// A failed write is only logged, and the caller gets no indication of it.
        /// </summary>
        public void setResultByToken(string tok, string val)
        {
            try
            {
                asrrs.setParam(tok, val);
            }
            catch (Exception e)
            {
                log.Error("Error setting result by token " + tok, e);
            }
        }

        public int getResultByToken(string tok, int def)
        {
            int back = def;
            try
            {
                ASRR par = asrrs[tok];
                if (par != null)
                {
                    back = SWUtil.strToIntDef(par.ValueString, def);
                }
                else
                {
                    back = def;
                }
            }
            catch (Exception e)
            {
                log.Error("Error getting result by token " + tok, e);
                back = def;
            }
            return back;
        }
        public void setResultByToken(string tok, int val)
        {
            try
            {
                // The number is stored as its string form, which getResultByToken(tok, int)
                // converts back.
                asrrs.setParam(tok, Convert.ToString(val));
            }
            catch (Exception e)
            {
                log.Error("Error setting result by token " + tok, e);
            }
        }
        #endregion

        #region Hilfsfunktionen für das Füllen von Parametern
        /// <summary>
        /// Copies request tokens one to one into advreq. Missing numeric tokens become -1 here, not
        /// the 0 that the typed properties return.
        /// </summary>
        public int fillAdvRequest(LPAdvRequest advreq)
        {
            advreq.Projectname = Projectname;
            advreq.EntryKey = getParamByToken("EK", string.Empty);
            advreq.LicFileID = getParamByToken("LID", string.Empty);
            advreq.EMailAdr = getParamByToken("EM", string.Empty);
            advreq.LicFileVersion = getParamByToken("LFV", -1);
            // LPVersion joins LPT and LPV. For example, LPT "W" and LPV "2.1" give "W:2.1", while
            // an empty LPT gives just "2.1".
            advreq.LPVersion = getParamByToken("LPT", string.Empty);
            if (!string.IsNullOrEmpty(advreq.LPVersion))
                advreq.LPVersion += ":";
            advreq.LPVersion += getParamByToken("LPV", string.Empty);
            advreq.Customername = getParamByToken("CN", string.Empty);
            advreq.RunNo = getParamByToken("RN", -1);
            advreq.Modulename = getParamByToken("MID", string.Empty);
            advreq.OEMName = getParamByToken("ON", string.Empty);
            advreq.Hostname = getParamByToken("HN", string.Empty);
            advreq.InstCodes = getParamByToken("IC", string.Empty);
            advreq.Domain = getParamByToken("DM", string.Empty);
            advreq.Username = getParamByToken("UN", string.Empty);
            advreq.OS = getParamByToken("OS", string.Empty);
            advreq.LVSName = getParamByToken("LVS", string.Empty);
            advreq.Code = getParamByToken("CD", string.Empty);
            // DMD falls back to the normal download mode when absent.
            advreq.DownloadMode = getParamByToken("DMD", (int)EnumDownloadMode.demNormal);
            advreq.Reseller = getParamByToken("RS", string.Empty);
            advreq.AppVersion = getParamByToken("AV", string.Empty);
            advreq.Additional = getParamByToken("ADD", string.Empty);
            // SID is copied without decoding. Subclasses that need the decoded value overwrite it
            // with SystemID afterwards.
            advreq.SystemID = getParamByToken("SID", string.Empty);
            advreq.Requesttype = getParamByToken("RT", -1);
            advreq.LicData = getParamByToken("LD", string.Empty);
            advreq.Special = getParamByToken("SP", string.Empty);
            advreq.ActivationKeytype = getParamByToken("AKT", -1);
            advreq.Actionmode = getParamByToken("ACM", -1);

            // No step reports failure, so the method returns 0 whenever it returns.
            return 0;
        }
        #endregion


    }
}
