// Written for this build from its callers (RecoveryCodes, CPRestartService, SearchHelpInfo): numbers of
// texts in the language file (languages/langConfig.xml) that these pages show.
namespace CI.Enumerations
{
    public enum LTextPool
    {
        ltpInfo = 7301,
        ltpNext = 7302,
        ltpRestart = 7303,
        ltpCPRestart = 7304,
        ltpCPRestartInfo = 7305,
        ltpCPRestartSaved = 7306,
        ltpSecurityCodesInfo = 7307,
        ltpGenerateSecurityCodes = 7308,
        ltpEmptyRecoveryCodesInfo = 7309,
        ltpExistingRecoveryCodesInfo = 7310,
        ltpSecurityCodesGeneratedMailSubject = 7311,
        ltpSearchHelpInfo = 7312,
        ltpSearchHelpInfoNotice = 7313,
        ltpSearchHelpInfoNotice1 = 7314,
        ltpSearchHelpInfoNotice2 = 7315,
        ltpSearchHelpInfoNotice3 = 7316,
        ltpSearchHelpInfoNotice4 = 7317,
        ltpSearchHelpInfoNotice5 = 7318
    }
}
