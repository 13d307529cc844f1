// Written for this build from its callers (RecoveryCodes, CPRestartService, SearchHelpInfo): numbers of
// texts in the language file (languages/langConfig.xml) that these pages show.
namespace CI.Enumerations
{
    public enum LTextPool
    {
        ltpInfo = 7201,
        ltpNext = 7202,
        ltpRestart = 7203,
        ltpCPRestart = 7204,
        ltpCPRestartInfo = 7205,
        ltpCPRestartSaved = 7206,
        ltpSecurityCodesInfo = 7207,
        ltpGenerateSecurityCodes = 7208,
        ltpEmptyRecoveryCodesInfo = 7209,
        ltpExistingRecoveryCodesInfo = 7210,
        ltpSecurityCodesGeneratedMailSubject = 7211,
        ltpSearchHelpInfo = 7212,
        ltpSearchHelpInfoNotice = 7213,
        ltpSearchHelpInfoNotice1 = 7214,
        ltpSearchHelpInfoNotice2 = 7215,
        ltpSearchHelpInfoNotice3 = 7216,
        ltpSearchHelpInfoNotice4 = 7217,
        ltpSearchHelpInfoNotice5 = 7218
    }
}
