/*
 * Turns a measurement-data request into an LPMData. Header and protocol fields come from request
 * tokens, and each MD element inside the MDATA XML becomes one typed entry. With anonymization on,
 * the serial and all identifying protocol fields are blanked and the key is hashed. fillMData
 * returns 0 on success, 3201 when MDATA is empty, and 3061 for unreadable XML or a wrong root. It
 * returns 3998 for other errors while reading entries and 3202 for anything outside that block.
 */
using SelvaLix.Domain.Entities;
using PelteLin;
using PelteLinMySQL.NET;
using System;
using System.Reflection;
using System.Xml;

namespace SelvaLix.service
{
    public class CallSendMData : CallBase
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Fills MData
        /// </summary>
        /// <param name="lpmdata"></param>
        /// <param name="systemtype">stored as host type</param>
        /// <returns></returns>
        public int fillMData(LPMData lpmdata, int systemtype)
        {
            int retco = 0;
            try
            {
                //MDataHeavy-Submission
                string prj = getParamByToken("PRJ", string.Empty);
                string mdprog = getParamByToken("MID", string.Empty);
                string mdkey = getParamByToken("MDK", string.Empty);
                string mdserial = getParamByToken("SN", string.Empty);
                string mdtype = getParamByToken("MDT", string.Empty);
                string tss = getParamByToken("TS", string.Empty);
                // ANO defaults to "1", so a request without it is anonymized.
                string anist = getParamByToken("ANO", "1");

                //Serialnumber anonymisieren
                bool anon = (SWUtil.strToIntDef(anist, 1) == 1);

                DateTime ts;
                // TS must be an ISO date like the example. Otherwise the current local time is
                // used for the header and for every entry.
                if (SWUtil.isISODate(tss)) //2011-04-03T13:32:07Z
                {
                    ts = SWUtil.getDateTimeFromISOString(tss);
                }
                else
                {
                    ts = DateTime.Now;
                }

                // The entry type comes from MDT, trimmed and compared case-insensitively. "s"
                // gives 1, "x" gives 2, any other non-empty text gives 3, and an empty MDT gives
                // 0.
                int ttp = 0;
                if (!string.IsNullOrEmpty(mdtype))
                {
                    if (mdtype.Trim().ToLower() == "s")
                    {
                        ttp = 1;
                    }
                    else if (mdtype.Trim().ToLower() == "x")
                    {
                        ttp = 2;
                    }
                    else
                    {
                        ttp = 3;
                    }
                }

                #region irgendwas noch in den MDatas

                string mdata = getParamByToken("MDATA", string.Empty);

                if (!string.IsNullOrEmpty(mdata))
                {

                    try
                    {
                        XmlDocument d = new XmlDocument();
                        d.XmlResolver = null;
                        // A parse failure sets 3061 and rethrows to the catch below, which keeps
                        // 3061 because retco is no longer 0.
                        try
                        {
                            d.LoadXml(mdata);
                        }
                        catch (Exception e1)
                        {
                            log.Error("No valid mdata values.", e1);
                            log.Error(string.Format("mdata xml is {0}", mdata));
                            retco = 3061;
                            throw;
                        }
                        XmlElement xroot = d.DocumentElement;
                        if (xroot != null)
                        {
                            // The root element must be named MDs; any other name also yields 3061.
                            if (xroot.Name == "MDs") { } else
                            {
                                retco = 3061; throw new Exception("Invalid MData Parameter Structure");
                            }
                        } else
                        {
                            retco = 3061; throw new Exception("Strange MData Parameter Structure");
                        }

                        // Hosttype is set to systemtype in both branches; only the identifying
                        // fields differ.
                        if (anon) //keine weiteren Infos!!!
                        {
                            log.Debug("Serial is anonymized");

                            mdserial = "";
                            // The serial is emptied and the key is replaced by the result of its
                            // MD5Hash extension before either reaches the header.
                            mdkey = mdkey.MD5Hash();

                            lpmdata.protocol_Customername = "";
                            lpmdata.protocol_SystemID = "";
                            lpmdata.protocol_InstCodes = "";
                            lpmdata.protocol_Hostname = "";
                            lpmdata.protocol_Hosttype = systemtype;
                            lpmdata.protocol_Domain = "";
                            lpmdata.protocol_Username = "";
                        }
                        else
                        {
                            lpmdata.protocol_Customername = getParamByToken("CN", string.Empty);
                            // SID is stored as sent, without the decoding done by
                            // CallBase.SystemID.
                            lpmdata.protocol_SystemID = getParamByToken("SID", string.Empty);
                            lpmdata.protocol_InstCodes = getParamByToken("IC", string.Empty);
                            lpmdata.protocol_Hostname = getParamByToken("HN", string.Empty);
                            lpmdata.protocol_Hosttype = systemtype;
                            lpmdata.protocol_Domain = getParamByToken("DM", string.Empty);
                            lpmdata.protocol_Username = getParamByToken("UN", string.Empty);
                        }

                        lpmdata.mdataHead.Serial = mdserial;
                        lpmdata.mdataHead.ModuleId = mdprog;
                        lpmdata.mdataHead.MDKey = mdkey;
                        lpmdata.mdataHead.Anonymized = anon;
                        lpmdata.mdataHead.Occurred = ts;
                        lpmdata.protocol_Projectname = prj;
                        lpmdata.protocol_LicFileVersion = getParamByToken("LFV", -1);
                        // Uses the same LPT:LPV joining as CallBase.fillAdvRequest, and LPT alone
                        // is also stored as the caller type.
                        lpmdata.protocol_LPVersion = getParamByToken("LPT", string.Empty);
                        if (!string.IsNullOrEmpty(lpmdata.protocol_LPVersion))
                            lpmdata.protocol_LPVersion += ":";
                        lpmdata.protocol_LPVersion += getParamByToken("LPV", string.Empty);
                        lpmdata.protocol_Callertype = getParamByToken("LPT", string.Empty);
                        lpmdata.protocol_RunNo = getParamByToken("RN", -1);
                        lpmdata.protocol_OEMName = getParamByToken("ON", string.Empty);
                        lpmdata.protocol_OS = getParamByToken("OS", string.Empty);
                        lpmdata.protocol_Reseller = getParamByToken("RS", string.Empty);
                        lpmdata.protocol_AppVersion = getParamByToken("AV", string.Empty);
                        lpmdata.protocol_Additional = getParamByToken("ADD", string.Empty);

                        // Only direct MD children of the root are read. Each one gets the project,
                        // module, type and timestamp from above; its sec and et attributes go into
                        // the section and entry fields.
                        XmlNodeList xmds = xroot.SelectNodes("MD");
                        foreach (XmlNode xx in xmds)
                        {
                            string xt = SWUtil.readXmlAttribute(xx, "t", "");
                            string xsec = SWUtil.readXmlAttribute(xx, "sec", "");
                            string xet = SWUtil.readXmlAttribute(xx, "et", "");
                            string cuv = xx.InnerText;

                            // The entry returned by getNewMData is filled in place.
                            MData dummy = lpmdata.getNewMData();
                            dummy.SECT_Projectname = prj;
                            dummy.SECT_ModuleID = mdprog;
                            dummy.SECT_MDSection = xsec;
                            dummy.SECT_MDEntry = xet;
                            dummy.SECT_MDType = ttp;
                            dummy.Occurred = ts;


                            // The t attribute selects the value type, compared case-insensitively.
                            // For example, t="i" with text 42 stores int 42, "f" stores a double,
                            // and "dt" stores a date. Any other or missing t stores the text as a
                            // string. Numbers are converted with 0 and 0.0 as fallbacks.
                            if (xt.ToLower() == "i")
                            {
                                dummy.SECT_DType = (int)EnumDatatype.et_Int;
                                dummy.iValue = SWUtil.strToIntDef(cuv, 0);
                            }
                            else if (xt.ToLower() == "f")
                            {
                                dummy.SECT_DType = (int)EnumDatatype.et_Double;
                                dummy.dValue = SWUtil.strToDoubleDef(cuv, 0.0);
                            }
                            else if (xt.ToLower() == "dt")
                            {
                                dummy.SECT_DType = (int)EnumDatatype.et_DateTime;
                                // An empty dt value means now. A non-empty value that is not an
                                // ISO date leaves dtValue as getNewMData created it.
                                if (string.IsNullOrEmpty(cuv))
                                { 
                                dummy.dtValue = DateTime.Now;
                                } else
                                {
                                    //2012-05-15T11:29:12.4420000+02:00
                                    if (SWUtil.isISODate(cuv))
                                    {
                                        dummy.dtValue = SWUtil.getDateTimeFromISOString(cuv);
                                    }
                                }
                            }
                            else
                            {
                                dummy.SECT_DType = (int)EnumDatatype.et_String;
                                dummy.sValue = cuv;
                            }

                        }
                    }
                    catch (Exception ee)
                    {
                        log.Error("Error reading ASReq Parameters", ee);
                        // A 3061 set above is kept; any other failure becomes 3998. Header fields
                        // and entries filled before the failure are not rolled back.
                        if (retco == 0)
                            retco = 3998;

                    }
                }
                else
                {
                    log.Error("No MData in transport data");
                    retco = 3201;
                }
                #endregion

            }
            catch (Exception e)
            {
                log.Error("Error processing mdata to store", e);
                // Reached only by exceptions from the steps before the MDATA block.
                retco = 3202;
            }
            return retco;
        }

        public CallSendMData(ASRPs myASRPs)
            : base(myASRPs)
        {
        }
    }
}
