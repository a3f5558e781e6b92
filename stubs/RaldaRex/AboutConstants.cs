// Stand-in constants of the maker's about-box type library (RaldaRex) that 010 names; the real
// values are not in the code. SetString's slot for the product description is eSLAInfoProgramDescr
// (3, the slot 024 passes). The modal mode is what 010 passes as ShowAboutDlg2's lUserLicenseRequire:
// 1, the flags 024's same call passes, which SLAbout's LicenseDlg and the stand-in read as "with the
// licence part".
namespace RaldaRex
{
    public static class SetStringItem
    {
        public const int SLA_String_ProductDescription = (int)eSLAboutInfoType.eSLAInfoProgramDescr;
    }

    public enum AboutDialogConst
    {
        SLA_ModalMode = SLAbout.LicenseDlg.withuserlicenseinfo
    }
}
