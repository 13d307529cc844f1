// Written for this build: a request of the LP client with the fields of the secure-level-2 calls
// (check/deactivate module, licence up-/download, init licence). CallBase.fillAdvRequest fills it
// from the call's tokens; protocolRequest (inherited) records it in tblWASRequest.
using SelvaLix.Domain.Entities;

namespace SelvaLix.service
{
    public class LPAdvRequest : LPRequest
    {
        /// <summary>
        /// tblWASRequest.Requesttype of the calls that set it themselves.
        /// </summary>
        public enum EnumRequesttype
        {
            art_DeactivateModule = 22,
            art_InitLicence = 31
        }

        public string LicFileID { get; set; } = "";
        public int LicFileVersion { get; set; } = -1;
        public string LVSName { get; set; } = "";
        public string Code { get; set; } = "";
        public int DownloadMode { get; set; } = (int)EnumDownloadMode.demNormal;
        public string LicData { get; set; } = "";
        public string Special { get; set; } = "";
        public int ActivationKeytype { get; set; } = -1;
        public int Actionmode { get; set; } = -1;

        protected override void fillRequest(ASRequest r, string ip, int systemtype)
        {
            base.fillRequest(r, ip, systemtype);
            r.LicenceID = LicFileID;
            r.FileVersion = LicFileVersion;
            r.LVSName = LVSName;
            r.Code = Code;
        }
    }
}
