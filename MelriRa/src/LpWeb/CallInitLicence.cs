/*
 * Handles an init-licence call. It reads the system type from the request parameters and moves the
 * licence file through the "LF" result parameter. The file is encoded or decoded with a routine
 * and password chosen by the request's control type, and then an advanced request is filled for
 * this call.
 */
using System;
using System.Web;
using System.Reflection;

using PelteLin.NET;

using log4net;

namespace LpWeb
{
    /// <summary>
    /// Summary description for CallInitLicence
    /// </summary>
    public class CallInitLicence : CallBase
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Parses the "ST" parameter, giving -1 when it is missing (logged) or not numeric.
        /// </summary>
        public Int32 Systemtype
        {
            get { 
                ASRP asrpSystemtype = asrps["ST"];

                Int32 systemtype = -1;
                if (asrpSystemtype != null)
                {
                    systemtype = SWUtil.strToIntDef(asrpSystemtype.ValueString, -1);
                }
                else
                {
                    log.Error("Systemtype does not exist in Params!");
                    systemtype = -1;
                }

                return systemtype;
            }
        }

        /// <summary>
        /// Decodes the "LF" result parameter (asrrs, not the request parameters) with a password
        /// derived from the request's RPW. Mac and Windows NT each use their own decoder and
        /// password routine.
        /// </summary>
        public String Licfile
        {
            get
            {
                String coded = asrrs.getParam("LF");
                String licfile = "";

                switch (asrps.ControlType)
                {
                    case (Int32)controltypes.MAC:
                        licfile = LPUtils.decodeStringForMac(coded, LPUtils.getMacPw2(asrps.RPW));
                        break;
                    case (Int32)controltypes.WINDOWSNT:
                        licfile = LPUtils.decodeStringForWin(coded, LPUtils.getWinPw3(asrps.RPW));
                        break;
                    case (Int32)controltypes.SWGDI_:
                        // SWGDI_ returns "" without logging, whereas any unlisted control type
                        // logs an error before returning "".
                        break;
                    default:
                        log.Error("Getting Licfile: controltype " + asrps.ControlType + " not supported.");
                        licfile = "";
                        break;
                }
                return licfile;
            }
            set
            {
                String coded = "";
                switch (asrps.ControlType)
                {
                    case (Int32)controltypes.MAC:
                        coded = LPUtils.codeStringForMac(value, LPUtils.getMacPw2(asrps.RPW));
                        break;
                    case (Int32)controltypes.WINDOWSNT:
                        coded = LPUtils.codeStringForWin(value, LPUtils.getWinPw3(asrps.RPW));
                        break;
                    case (Int32)controltypes.SWGDI_:
                        break;
                    default:
                        log.Error("Setting Licfile: controltype " + asrps.ControlType + " not supported.");
                        coded = "";
                        break;
                }
                // LF is always written, so an SWGDI_ or unsupported control type replaces any
                // earlier value with "".
                asrrs.setParam("LF", coded);
            }
        }

        /// <summary>
        /// Fills the common fields first and then, only on NoError, the init-licence fields. Both
        /// EntryKey and SystemID receive the SystemID.
        /// </summary>
        public Int32 fillAdvRequest(LPAdvRequest advreq)
        {
            Int32 ret = base.fillAdvRequest(advreq);
            if (ret == (Int32)errors.NoError)
            {
                advreq.Requesttype = 31; //Init Lizenz
                advreq.Projectname = Projectname;
                advreq.EntryKey = SystemID;
                advreq.Customername = Customername;
                advreq.EMailAdr = EMailAdr;
                advreq.SystemID = SystemID;
            }
            return ret;
        }

        public CallInitLicence(ASRPs myASRPs) : base(myASRPs)
        {
        }

    }
}
