// Written for this build from its callers (DisplayFields; the numbers are the ones ManageUser stores as a new user's
// defaults and the info boxes LPWASRequestInfo / LPWASActivationInfo look up): the columns a user may choose for
// the activation and request grids, each by the number of its caption in the language file.
namespace MelriRa
{
    public enum ActivationUserSettingsField
    {
        Islocked = 35,
        MaxTries = 36,
        Keytype = 37,
        Customername = 38,
        Thekey = 39,
        Licenceid = 44,
        Email = 45,
        Moduleid = 46,
        IP = 47,
        Requesttype = 68,
        Result = 69,
        Tries = 70,
        CheckLicenceDays = 71,
        Projectname = 85,
        ExternalGroup = 87,
        ExternalID = 88,
        Created = 89,
        FileVersion = 95,
        FileDate = 96,
        LPVersion = 97,
        OEMname = 98,
        RunNo = 99,
        RequestTime = 100,
        Country = 203,
        Reseller = 492,
        ModuleVersion = 493,
        CallerType = 496
    }
}
