/*
 * Handles licence initialisation. The request supplies a system type and the usual identity
 * tokens. The licence file travels in the reply under LF, encoded for Mac or Windows with a key
 * derived from the request's RPW, and the getter reverses that encoding.
 */
using PelteLinMySQL.NET;
using System.Reflection;

namespace SelvaLix.service
{
    public class CallInitLicence : CallBase
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public int Systemtype
        {
            get
            {
                // Returns -1 when ST is absent, which is also logged as an error.
                ASRP par = asrps["ST"];

                int dummy = -1;

                if (par != null)
                {
                    dummy = SWUtil.strToIntDef(par.ValueString, -1);
                }
                else
                {
                    log.Error("Systemtype does not exist in Params!");
                    dummy = -1;
                }
                return dummy;
            }
        }

        public string Licfile
        {
            get
            {
                // Reads LF from the reply, not the request, so it returns what the setter stored.
                // AndroidX gives an empty string without logging; control types without a case log
                // an error.
                string tmp = asrrs.getParam("LF");
                string dummy = "";

                switch (asrps.ControlType)
                {
                    case (int)EnumControltype.ct_Mac:
                        #region Decoding on Mac (Mac_up2_AS20)
                        dummy = LPUtils.decodeStringForMac(tmp, LPUtils.getMacPw2(asrps.RPW));
                        #endregion
                        break;
                    case (int)EnumControltype.ct_Win:
                        #region Decoding on Win (Win_up2_AS20)
                        dummy = LPUtils.decodeStringForWin(tmp, LPUtils.getWinPw3(asrps.RPW));
                        #endregion
                        break;
                    case (int)EnumControltype.ct_AndroidX:
                        break;
                    default:
                        log.Error("Getting Licfile: controltype " + asrps.ControlType.ToString() + " not supported.");
                        dummy = "";
                        break;
                }

                return dummy;
            }

            set
            {
                string tmp = "";
                // Mac and Windows use different codecs and key derivations. For AndroidX and
                // unsupported types, LF is set to an empty string, which replaces any earlier
                // value.
                switch (asrps.ControlType)
                {
                    case (int)EnumControltype.ct_Mac:
                        #region Encoding on Mac (Mac_up2_AS20)
                        tmp = LPUtils.codeStringForMac(value, LPUtils.getMacPw2(asrps.RPW));
                        #endregion
                        break;
                    case (int)EnumControltype.ct_Win:
                        #region Encoding on Win (Win_up2_AS20)                        
                        tmp = LPUtils.codeStringForWin(value, LPUtils.getWinPw3(asrps.RPW));
                        #endregion
                        break;
                    case (int)EnumControltype.ct_AndroidX:
                        break;
                    default:
                        log.Error("Setting Licfile: controltype " + asrps.ControlType.ToString() + " not supported.");
                        tmp = "";
                        break;
                }

                asrrs.setParam("LF", tmp);

            }
        }

        public int fillAdvRequest(LPAdvRequest advreq)
        {
            // Hides the base method. Only when the base fill returns 0 are the request type and
            // identity fields replaced. EntryKey is overwritten with the decoded SystemID rather
            // than the EK token.
            int retco = base.fillAdvRequest(advreq);
            if (retco == 0)
            {
                advreq.Requesttype = (int)LPAdvRequest.EnumRequesttype.art_InitLicence;
                advreq.Projectname = Projectname;
                advreq.EntryKey = SystemID;
                advreq.Customername = Customername;
                advreq.EMailAdr = EMailAdr;
                advreq.SystemID = SystemID;
            }
            return retco;
        }

        public CallInitLicence(ASRPs myASRPs)
            : base(myASRPs)
        {
        }
    }
}
