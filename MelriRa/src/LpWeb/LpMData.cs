/*
 * Holds one metrics-data call: the protocol fields, one MDataHead and an aggregate of MData
 * entries created through getNewMData. saveAll writes the head and then each entry, with its
 * section looked up or added, inside one SQL transaction that is committed only if every step
 * succeeds. protocolCall separately records the call as a WASRequest through the PelteLin storage
 * layer, using the protocol fields, the head's serial and module ID, and the caller's IP.
 */
using System;
using log4net;
using System.Reflection;
using System.Data.SqlClient;
using ActivationServer.Domain.Services;
using ActivationServer.Domain.Aggregates;
using ActivationServer.Domain.Entities;

namespace LpWeb
{
    /// <summary>
    /// class that contains the parameters of a MetricsDataCall
    /// </summary>
    public class LPMData
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The protocol_* fields are read by protocolCall only; saveAll does not store them.
        /// </summary>
        public string protocol_Projectname;
        public int protocol_LicFileVersion;
        public string protocol_LPVersion;
        public string protocol_Callertype;
        public string protocol_Customername;
        public int protocol_RunNo;
        public string protocol_OEMName;
        public string protocol_Hostname;
        public string protocol_Domain;
        public string protocol_Username;
        public string protocol_OS;
        public string protocol_Reseller;
        public string protocol_AppVersion;
        public string protocol_Additional;
        public string protocol_SystemID;
        public string protocol_InstCodes;

        MDataHead _mdataHead = new MDataHead();
        /// <summary>
        /// Always returns the same instance, so callers fill the head in place.
        /// </summary>
        public MDataHead mdataHead { get { return _mdataHead; } }

        MDataAggregate _mdataAggregate = new MDataAggregate();
        /// <summary>
        /// Always returns the same aggregate; saveAll stores each entry in its enumeration order.
        /// </summary>
        public MDataAggregate mdataAggregate { get { return _mdataAggregate; } }




        public LPMData()
            : base()
        { }
        #region Methods

        /// <summary>
        /// The new entry is added to the aggregate before it is returned, so the caller's later
        /// changes to it are what saveAll stores. A failure is logged and returns null.
        /// </summary>
        public MData getNewMData()
        {
            try
            {
                MData result = new MData();
                _mdataAggregate.Add(result);
                return result;
            }
            catch (Exception x)
            {
                log.Error("Error creating new MData", x);
                return null;
            }
        }

        public int saveAll(string connectionstring, int idxActivation)
        {
            // Starts at 3998 and becomes 0 on commit, or 3008 on rollback or on any exception.
            int result = 3998;

            try
            {
                using (SqlConnection dbCon = new SqlConnection(connectionstring))
                {
                    dbCon.Open();

                    // A named transaction whose name is reused in Rollback. Every service call
                    // below gets this transaction so all writes commit or roll back together.
                    SqlTransaction dbTx = dbCon.BeginTransaction("mdatatrans");
                    MDataHeadService mdatahServ = new MDataHeadService(dbCon);

                    bool ret = true;
                    if (ret)
                    {
                        try
                        {
                            // A positive idxActivation links the head to that activation; zero or
                            // a negative value stores null.
                            if (idxActivation > 0)
                            {
                                _mdataHead.idxWASActivation = idxActivation;
                            }
                            else
                            {
                                _mdataHead.idxWASActivation = null;
                            }

                            // A false Save or an exception marks failure, which skips the entries
                            // and leads to rollback.
                            if (!mdatahServ.Save(_mdataHead, dbTx))
                                ret = false;
                        }
                        catch (Exception x)
                        {
                            log.Error("Error saving MDataHead", x);
                            ret = false;
                        }
                    }
                    if (ret)
                    {
                        try
                        {
                            MDataSectionService mdatasServ = new MDataSectionService(dbCon);
                            MDataService mdataServ = new MDataService(dbCon);
                            int idxMDataSection;
                            // For each entry, the section ID comes from getOrAddSection using the
                            // entry's project, module, type, section, entry and data type, and a
                            // negative ID counts as failure. The first failure throws to the
                            // catch, which stops the loop, so later entries are never written.
                            foreach (MData md in _mdataAggregate)
                            {
                                idxMDataSection = mdatasServ.getOrAddSection(md.SECT_Projectname, md.SECT_ModuleID, md.SECT_MDType, md.SECT_MDSection, md.SECT_MDEntry, md.SECT_DType, dbTx);
                                if (idxMDataSection < 0)
                                {
                                    ret = false;
                                    throw new Exception("MDataSection can not be read or added");
                                }
                                // Takes idMDataHead from the head after its Save in this same
                                // transaction.
                                md.idxMDataHead = mdataHead.idMDataHead;
                                md.idxMDataSection = idxMDataSection;
                                if (!mdataServ.Save(md, dbTx))
                                {
                                    ret = false;
                                    throw new Exception("MData can not be saved");
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            log.Error("Processing store of MData failed", x);
                            ret = false;
                        }
                    }
                    // Commit happens only when the head and every entry succeeded; otherwise the
                    // rollback undoes all writes made in this transaction, section rows included.
                    if (ret)
                    {
                        dbTx.Commit();
                        result = 0;
                    }
                    else
                    {
                        dbTx.Rollback("mdatatrans");
                        result = 3008;
                    }
                }
            }
            catch (Exception x)
            {
                // Exceptions outside the inner handlers, such as opening the connection or
                // committing, also give 3008. The using block disposes the connection on every
                // path.
                log.Error("Error saving Metrics", x);
                result = 3008;
            }
            return result;
        }

        /// <summary>
        /// Builds a single WASRequest inside a new WASRequests collection. LicenceID, eMail,
        /// LVSName and code are left empty, the request time is the current time, Requesttype is
        /// fixed at 61, and Result is set to 0 and explicitly marked non-null.
        /// </summary>
        public bool protocolCall(PelteLin.NET.SJDBProperty dbp, string ip)
        {
            bool result = false;

            log.Debug("protocolling SendMDataCall...");
            try
            {
                WASRequests requests = new WASRequests();
                WASRequest jnic = new WASRequest();
                jnic.initObject(requests);
                requests.Add(jnic);
                jnic.getFieldByName("Projectname").AsString = protocol_Projectname;
                jnic.getFieldByName("LicenceID").AsString = "";
                jnic.getFieldByName("eMail").AsString = "";
                jnic.getFieldByName("TheKey").AsString = mdataHead.Serial;
                jnic.getFieldByName("FileVersion").AsInteger = protocol_LicFileVersion;
                jnic.getFieldByName("LPVersion").AsString = protocol_LPVersion;
                jnic.getFieldByName("CallerType").AsString = protocol_Callertype;
                jnic.getFieldByName("Customername").AsString = protocol_Customername;
                jnic.getFieldByName("RunNo").AsInteger = protocol_RunNo;
                jnic.getFieldByName("ModuleID").AsString = mdataHead.ModuleId;
                jnic.getFieldByName("IPAddress").AsString = ip;
                jnic.getFieldByName("RequestTime").AsDate = DateTime.Now;
                jnic.getFieldByName("Requesttype").AsInteger = 61;
                jnic.getFieldByName("Result").AsInteger = 0;
                jnic.getFieldByName("Result").Null = false;
                jnic.getFieldByName("OEMname").AsString = protocol_OEMName;
                jnic.getFieldByName("Hostname").AsString = protocol_Hostname;
                jnic.getFieldByName("Domain").AsString = protocol_Domain;
                jnic.getFieldByName("Username").AsString = protocol_Username;
                jnic.getFieldByName("OS").AsString = protocol_OS;
                jnic.getFieldByName("LVSName").AsString = "";
                jnic.getFieldByName("code").AsString = "";
                jnic.getFieldByName("Reseller").AsString = protocol_Reseller;
                jnic.getFieldByName("AppVersion").AsString = protocol_AppVersion;
                jnic.getFieldByName("Additional").AsString = protocol_Additional;
                jnic.getFieldByName("SystemID").AsString = protocol_SystemID;
                jnic.getFieldByName("Downloaded").AsBoolean = false;
                jnic.getFieldByName("Uploaded").AsBoolean = false;

                // Install codes are inserted only when present. After anonymization in
                // CallSendMData they are empty, so this is skipped.
                if (!String.IsNullOrEmpty(protocol_InstCodes))
                {
                    jnic.insertInstcodes(protocol_InstCodes);
                }

                // Storing happens in two steps, the collection first and then jnic.storeAllData.
                // The method returns true only when both succeed; a failure or exception is logged
                // and returns false.
                if (!requests.storeCollInDB(dbp))
                {
                    log.Warn("WASRequest could not be stored.");
                    result = false;
                }
                else
                {
                    if (!jnic.storeAllData(dbp))
                    {
                        log.Warn("WASRequest data could not be stored.");
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            catch (Exception x)
            {
                log.Error("protocolling SendMData Call failed", x);
                result = false;
            }
            return result;
        }

        #endregion
    }
}
