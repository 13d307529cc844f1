/*
 * Collects one metrics head with its list of MData rows and writes them to MySQL, and separately
 * records a request log entry for the call. Callers fill mdataHead and add rows through
 * getNewMData, then call saveAll. saveAll stores the head and every row inside one transaction, so
 * a failure anywhere rolls all of them back. protocolCall combines the public protocol_ fields
 * with the head's serial and module id to build a request record and its inst codes, each saved on
 * its own without a transaction.
 */
using System;

using System.Reflection;
using log4net;

using MySql.Data.MySqlClient;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Services;

namespace SelvaLix.service
{
    public class LPMData
    {
        /// <summary>
        /// Class-wide logger. Every failure in this class is logged and turned into a return value
        /// rather than rethrown.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // head with applicationdata
        #region // Aggregates

        private MDataHead _mdataHead = new MDataHead();
        /// <summary>
        /// Created with the instance and never replaced, so callers set head fields on this object
        /// before calling saveAll or protocolCall.
        /// </summary>
        public MDataHead mdataHead
        {
            get { return this._mdataHead; }
        }


        private MDataAggregate _mdataAggregate = new MDataAggregate();
        /// <summary>
        /// Rows registered by getNewMData. saveAll links each one to the head and a section before
        /// saving it.
        /// </summary>
        public MDataAggregate mdataAggregate
        {
            get { return this._mdataAggregate; }
        }
        #endregion

        // protocolling
        public string protocol_Projectname = null;
        /// <summary>
        /// These protocol_ fields are read only by protocolCall, which copies them into the request
        /// record.
        /// </summary>
        public int protocol_LicFileVersion = 0;
        public string protocol_LPVersion = null;
        public string protocol_Callertype = null;
        public string protocol_Customername = null;
        public int protocol_RunNo = 0;
        public string protocol_OEMName = null;
        public string protocol_Hostname = null;
        public int protocol_Hosttype = 0;
        public string protocol_Domain = null;
        public string protocol_Username = null;
        public string protocol_OS = null;
        public string protocol_Reseller = null;
        public string protocol_AppVersion = null;
        public string protocol_Additional = null;
        public string protocol_SystemID = null;
        public string protocol_InstCodes = null;

        public LPMData()
        {

        }

        /// <summary>
        /// Creates a row, registers it in the aggregate and hands the same object back for the
        /// caller to fill, so later changes to it are what saveAll stores. Returns null if creating
        /// or adding throws.
        /// </summary>
        public MData getNewMData()
        {
            try
            {
                MData m = new MData();
                this._mdataAggregate.Add(m);
                return m;
            }
            catch (Exception ex)
            {
                log.Error("Error creating new MData", ex);
                return null;
            }
        }

        /// <summary>
        /// Writes the head and then each MData row in one MySQL transaction on a new connection.
        /// Returns 0 when committed and 3008 when rolled back, or when opening the connection or
        /// starting the transaction throws.
        /// </summary>
        public int saveAll(string connectionstring, int idxActivation)
        {
            int result = 3998;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionstring))
                {
                    conn.Open();

                    MySqlTransaction tr;
                    // Every save below receives this transaction, so nothing is committed until
                    // the conclusion step decides between Commit and Rollback.
                    tr = conn.BeginTransaction();
                    
                    // get HeadService and section-, LVTypeService to store all 
                    MDataHeadService blHead = new MDataHeadService(conn);

                    bool ok = true;
                    if (ok)
                    {
                        // store head
                        try
                        {
                            // set idxActivation in head if there is one
                            if (idxActivation > 0)
                            {
                                this._mdataHead.idxWASActivation = idxActivation;
                            }
                            else
                            {
                                this._mdataHead.idxWASActivation = null;
                            }
                            // The head is saved before any row, because each row reads
                            // mdataHead.idMDataHead after this save.
                            if (!blHead.Save(this._mdataHead, tr))
                            {
                                ok = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error("Error saving MDataHead", ex);
                            ok = false;
                        }
                    }
                    if (ok)
                    {
                        // store singles, try to link to section
                        try
                        {
                            MDataSectionService blSect = new MDataSectionService(conn);
                            MDataService blMDataVals = new MDataService(conn);

                            foreach (MData m in this._mdataAggregate)
                            {
                                // get idxSection
                                int lSectionid = blSect.getOrAddSection(m.SECT_Projectname, m.SECT_ModuleID, m.SECT_MDType,
                                                            m.SECT_MDSection, m.SECT_MDEntry, m.SECT_DType, tr);
                                // Each row's section is found or created from its six section
                                // fields. A negative id throws to leave the loop, and the catch
                                // turns that into a rollback that also undoes the head.
                                if (lSectionid < 0)
                                {
                                    ok = false;
                                    throw new Exception("MDataSection can not be read or added");
                                }

                                // Links the row to the head saved above and to the section just
                                // resolved.
                                m.idxMDataHead = this.mdataHead.idMDataHead;
                                m.idxMDataSection = lSectionid;

                                // A failed row save also throws, so no later row is attempted and
                                // the whole transaction is rolled back.
                                if (!blMDataVals.Save(m, tr))
                                {
                                    ok = false;
                                    throw new Exception("MData can not be saved");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error("Processing store of MData failed", ex);
                            ok = false;
                        }

                    }


                    // conclusion
                    if (ok)
                    {
                        // storing went ok
                        tr.Commit();
                        result = 0;
                    }
                    else
                    {
                        // error found during save: let's roll back...
                        tr.Rollback();
                        result = 3008;
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("Error saving Metrics", ex);
                // Reached when opening the connection or beginning the transaction throws. The
                // using block disposes the connection in every case.
                result = 3008;
            }


            return result;
        }

        /// <summary>
        /// Stores a request record describing this call, using its own connection. Returns true
        /// only when the request and every inst code were saved. Saves pass a null transaction, so
        /// a stored request remains even when a later inst code fails and the result turns false.
        /// </summary>
        public bool protocolCall(string connstring, string ip)
        {
            bool result = false;

            log.Debug("protocolling SendMDataCall...");

            try
            {
                using (MySqlConnection splConn = new MySqlConnection(connstring))
                {
                    splConn.Open();

                    // using AS Service																					 
                    ASRequestService BLRequest = new ASRequestService(splConn);
                    // Both services share the connection opened above.
                    ASInstCodeService BLInstcodes = new ASInstCodeService(splConn);
					
					// local copy to allow for later in-dialog adjustments
					ASRequestBO BORequest = new ASRequestBO();
				
                    // fill new WASRequest
                    BORequest.request.Projectname = this.protocol_Projectname;
                    // Request fields this call has no data for are set to empty strings, and the
                    // upload and download flags to false.
                    BORequest.request.LicenceID = "";
                    BORequest.request.eMail = "";
                    // The key and module id come from mdataHead, so the head must be filled before
                    // this call.
                    BORequest.request.TheKey = this.mdataHead.Serial;
                    BORequest.request.FileVersion = this.protocol_LicFileVersion;
                    BORequest.request.LPVersion = this.protocol_LPVersion;
                    BORequest.request.CallerType = this.protocol_Callertype;
                    BORequest.request.Customername = this.protocol_Customername;
                    BORequest.request.RunNo = this.protocol_RunNo;
                    BORequest.request.ModuleID = this.mdataHead.ModuleId;
                    BORequest.request.IPAddress = ip;
                    BORequest.request.RequestTime = System.DateTime.Now;
                    BORequest.request.Requesttype = 61; // new decentral MetricsStoreDB
                    BORequest.request.Result = 0;
                    BORequest.request.OEMname = this.protocol_OEMName;
                    BORequest.request.Domain = this.protocol_Domain;
                    BORequest.request.Hostname = this.protocol_Hostname;
                    BORequest.request.Hosttype = this.protocol_Hosttype;
                    BORequest.request.Username = this.protocol_Username;
                    BORequest.request.OS = this.protocol_OS;
                    BORequest.request.LVSName = "";
                    BORequest.request.Code = "";
                    BORequest.request.Reseller = this.protocol_Reseller;
                    BORequest.request.AppVersion = this.protocol_AppVersion;
                    BORequest.request.Additional = this.protocol_Additional;
                    BORequest.request.SystemID = this.protocol_SystemID;
                    BORequest.request.Downloaded = false;
                    BORequest.request.Uploaded = false;

                    // insertInstcodes receives protocol_InstCodes only when that string is
                    // non-empty.
                    if (!string.IsNullOrEmpty(this.protocol_InstCodes))
                    {
                        BORequest.insertInstcodes(this.protocol_InstCodes);
                    }

                    // Inst codes are written only after the request is saved, because each one
                    // takes idWASRequest from it.
                    if (!BLRequest.Save(BORequest.request, null))
                    {
                        log.Warn("WASRequest could not be stored.");
                        result = false;
                    }
                    else
                    {
                        result = true;
                        // also store found InstCodes
                        foreach (ASInstCode ic in BORequest.instcodes)
                        {
                            ic.idxWASRequest = BORequest.request.idWASRequest;
                            // A failed inst code is logged and the loop goes on with the rest, so
                            // one failure does not stop the others from being stored.
                            if (!BLInstcodes.Save(ic, null))
                            {
                                log.Warn("InstCode for WASRequest could not be stored.");
                                result = false;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("protocolling SendMData Call failed", ex);
                result = false;
            }



            return result;
        }
    }
}
