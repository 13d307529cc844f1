/*
 * Parses a metrics-data request into an LPMData object. It reads header tokens, checks an XML
 * payload whose root element must be MDs, and creates one MData entry per MD child through
 * lpmdata.getNewMData. An anonymize flag, on by default, blanks the serial and the identifying
 * protocol fields and hashes the key. Failures are returned as numeric codes instead of being
 * thrown, so the caller only sees 0 or an error code.
 */
using System;
using System.Linq;
using System.Xml;
using PelteLin.NET;
using log4net;
using ActivationServer.Domain.Aggregates;
using ActivationServer.Domain.Entities;

namespace LpWeb
{
    /// <summary>
    /// Request handler built on CallBase; it fills an LPMData from the request tokens and does no
    /// storing itself.
    /// </summary>
    public class CallSendMData : CallBase
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        #region ####################### Parameters ###################################

        #endregion ####################### Parameters ###################################

        #region ################ Constructors / Destructors ##########################
        public CallSendMData(ASRPs myASRPs) :
            base(myASRPs)
        { }

        #endregion

        #region ################ Methods ##############################################

        /// <summary>
        /// transports metrics data from the interface to LPMData-object
        /// </summary>
        /// <returns>0 if all was ok else return code</returns>
        public int fillMData(LPMData lpmdata)
        {
            // Stays 0 on success. Inner failures set a specific code before throwing, so the catch
            // blocks below can keep it.
            int result = 0;
            try
            {
                // prepare parameters
                string projectname = getParamByToken("PRJ", String.Empty);
                string moduleid = getParamByToken("MID", String.Empty);
                string mdkey = getParamByToken("MDK", String.Empty);
                string serial = getParamByToken("SN", String.Empty);
                string mdtype = getParamByToken("MDT", String.Empty);
				// The TS timestamp is used only if it passes the ISO check; otherwise the current
				// local time is used. The chosen time goes to the head and to every entry.
				string sttsstmp = getParamByToken("TS", String.Empty);
                // ANO defaults to "1", and a value that doesn't parse as an integer also becomes 1
                // through strToIntDef. So "0" or "2" turn anonymization off, while a missing token
                // or "yes" leaves it on.
                string anonymize = getParamByToken("ANO", "1");
                bool banonymize = SWUtil.strToIntDef(anonymize, 1) == 1;
                DateTime sstmp;
                if (SWUtil.isISODate(sttsstmp))
                    sstmp = SWUtil.getDateTimeFromISOString(sttsstmp);
                else
                    sstmp = DateTime.Now;

                // Metrics type code, ignoring case and surrounding whitespace: 0 when MDT is
                // missing or empty, 1 for "s", 2 for "x", and 3 for any other text. For example, "
                // X " gives 2.
                int imdtype = 0;
                if (!String.IsNullOrEmpty(mdtype))
                {
                    if (mdtype.Trim().ToLower() == "s")
                        imdtype = 1;
                    else if (mdtype.Trim().ToLower() == "x")
                        imdtype = 2;
                    else
                        imdtype = 3;
                }
                // Without an MDATA payload the method returns 3201 and lpmdata is left untouched.
                String mdXML = getParamByToken("MDATA", String.Empty);
                if (!String.IsNullOrEmpty(mdXML))
                {
                    try
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        // This catch logs, sets 3061 and rethrows, so the enclosing catch finds
                        // result already nonzero and keeps 3061 instead of 3998.
                        try
                        {
                            xmldoc.LoadXml(mdXML);
                        }
                        catch (Exception)
                        {
                            log.Error("No valid mdata values.");
                            result = 3061;
                            throw;
                        }
                        // The root element must be named exactly MDs (case-sensitive). Any other
                        // root, or no root element at all, ends processing with 3061.
                        XmlElement ls_profiles = xmldoc.DocumentElement;
                        if (ls_profiles != null)
                        {
                            if (ls_profiles.Name != "MDs")
                            {
                                result = 3061;
                                throw new Exception("Invalid MData Parameter Structure");
                            }
                        }
                        else
                        {
                            result = 3061;
                            throw new Exception("Strange MData Parameter Structure");
                        }

                        // Anonymizing clears the serial and the six identifying protocol fields
                        // and stores the MD5Hash of mdkey instead of the key itself.
                        if (banonymize)
                        {
                            log.Debug("Serial is anonymized");
                            serial = "";
                            mdkey = mdkey.MD5Hash();
                            lpmdata.protocol_Customername = "";
                            lpmdata.protocol_SystemID = "";
                            lpmdata.protocol_InstCodes = "";
                            lpmdata.protocol_Hostname = "";
                            lpmdata.protocol_Domain = "";
                            lpmdata.protocol_Username = "";
                        }
                        else
                        {
                            lpmdata.protocol_Customername = getParamByToken("CN", String.Empty);
                            lpmdata.protocol_SystemID = getParamByToken("SID", String.Empty);
                            lpmdata.protocol_InstCodes = getParamByToken("IC", String.Empty);
                            lpmdata.protocol_Hostname = getParamByToken("HN", String.Empty);
                            lpmdata.protocol_Domain = getParamByToken("DM", String.Empty);
                            lpmdata.protocol_Username = getParamByToken("UN", String.Empty);
                        }
                        //--- put MData Params into LPMData object
                        lpmdata.mdataHead.Serial = serial;
                        lpmdata.mdataHead.ModuleId = moduleid;
                        lpmdata.mdataHead.MDKey = mdkey;
                        lpmdata.mdataHead.Anonymized = banonymize;
                        lpmdata.mdataHead.Occurred = sstmp;

                        // These protocol fields are filled whether or not anonymization is on.
                        lpmdata.protocol_Projectname = projectname;
                        // Integer tokens use -1 as their default.
                        lpmdata.protocol_LicFileVersion = getParamByToken("LFV", -1);
                        lpmdata.protocol_LPVersion = getParamByToken("LPT", String.Empty);
                        // LPVersion becomes "<LPT>:<LPV>", with the colon added only when LPT is
                        // non-empty. For example, LPT "W" and LPV "5" give "W:5", while an empty
                        // LPT gives just "5".
                        if (!String.IsNullOrEmpty(lpmdata.protocol_LPVersion))
                            lpmdata.protocol_LPVersion += ":";
                        lpmdata.protocol_LPVersion += getParamByToken("LPV", String.Empty);
                        lpmdata.protocol_Callertype = getParamByToken("LPT", String.Empty);
                        lpmdata.protocol_RunNo = getParamByToken("RN", -1);
                        lpmdata.protocol_OEMName = getParamByToken("ON", String.Empty);
                        lpmdata.protocol_OS = getParamByToken("OS", String.Empty);
                        lpmdata.protocol_Reseller = getParamByToken("RS", String.Empty);
                        lpmdata.protocol_AppVersion = getParamByToken("AV", String.Empty);
                        lpmdata.protocol_Additional = getParamByToken("ADD", String.Empty);

                        // Find MData-Parameters
                        XmlNodeList ls_nodes = ls_profiles.SelectNodes("MD");
                        // One MData is created per MD child of the root. getNewMData adds the
                        // entry to the aggregate before its fields are set here.
                        foreach (XmlNode ls_node in ls_nodes)
                        {
                            // Missing attributes read as empty strings. The t attribute selects
                            // the value type below.
                            string ttype = ls_node.readXmlAttribute("t", "");
                            string tsec = ls_node.readXmlAttribute("sec", "");
                            string tet = ls_node.readXmlAttribute("et", "");
                            string tparam = ls_node.InnerText;
                            MData md = lpmdata.getNewMData();
                            md.SECT_Projectname = projectname;
                            md.SECT_ModuleID = moduleid;
                            md.SECT_MDSection = tsec;
                            md.SECT_MDEntry = tet;
                            md.SECT_MDType = imdtype;
                            md.Occurred = sstmp;
                            // Type dispatch, ignoring case: "i" gives DType 1 with an integer
                            // value that falls back to 0; "f" gives DType 2 with a double that
                            // falls back to 0.0; "dt" gives DType 3. Anything else, including a
                            // missing t, gives DType 0 with the raw text.
                            if (ttype.ToLower() == "i")
                            {
                                md.SECT_DType = 1;
                                md.iValue = SWUtil.strToIntDef(tparam, 0);
                            }
                            else if (ttype.ToLower() == "f")
                            {
                                md.SECT_DType = 2;
                                md.dValue = SWUtil.strToDoubleDef(tparam, 0.0);
                            }
                            else if (ttype.ToLower() == "dt")
                            {
                                md.SECT_DType = 3;
                                // An empty text takes the current time. A non-empty text is
                                // assigned only when it passes the ISO check.
                                if (String.IsNullOrEmpty(tparam))
                                {
                                    md.dtValue = DateTime.Now;
                                }
                                else
                                {
                                    if (SWUtil.isISODate(tparam))
                                    {
                                        md.dtValue = SWUtil.getDateTimeFromISOString(tparam);
                                    }
                                }
                            }
                            else
                            {
                                md.SECT_DType = 0;
                                md.sValue = tparam;
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        // Any failure in payload processing keeps a code that is already set
                        // (3061) and otherwise reports 3998. MData entries added before the
                        // failure remain in lpmdata.
                        log.Error("Error reading ASReq Parameters", x);
                        if (result == 0) 
                            result = 3998;
                    }
                }
                else
                {
                    log.Error("No MData in transport data");
                    result = 3201;
                }
            }
            catch (Exception x)
            {
                // Any exception escaping the payload block's own handling ends here and replaces
                // the result with 3202.
                log.Error("Error processing mdata to store", x);
                result = 3202;
            }
            return result;
        }
        #endregion
    }
}
