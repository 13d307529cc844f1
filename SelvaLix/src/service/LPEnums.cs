// Written for this build: the enums of the LP client protocol and of tblLicVal that the service
// classes use. The numbers are the ones the code and the stored data already carry (control types
// 101/715 in ASRPs/ASRRs, DType 1-3 in the metrics queries, Grouptype/Parttype in tblLicVal).
namespace SelvaLix.service
{
    /// <summary>
    /// Client platform of a call; selects the parameter encoding.
    /// </summary>
    public enum EnumControltype
    {
        ct_Mac = 101,
        ct_Win = 715,
        ct_AndroidX = 901
    }

    public enum EnumDownloadMode
    {
        demNormal = 0
    }

    /// <summary>
    /// Value column of a metrics entry (tblMDataSection.DType).
    /// </summary>
    public enum EnumDatatype
    {
        et_String = 0,
        et_Int = 1,
        et_Double = 2,
        et_DateTime = 3
    }

    public enum LicenceApplyDataMode
    {
        allWhenModified = 1,
        allWhenApplied = 2
    }

    /// <summary>
    /// tblLicVal.Grouptype
    /// </summary>
    public enum licvalGrouptype
    {
        licence = 0,
        module = 1,
        config = 2
    }

    /// <summary>
    /// tblLicVal.Parttype
    /// </summary>
    public enum licvalParttype
    {
        licencedata = 0,
        moduledata = 1,
        configvalue = 2,
        licencekey = 3,
        modulekey = 4,
        moduleuser = 5
    }
}
