// Stand-in constants of the maker's about-box type library (RaldaRex) that 010 names; the real
// values are not in the code. SetString's slot for the product description is eSLAInfoProgramDescr
// (3, the slot 024 passes); the modal mode is the dialog's plain mode (0: modal, no licence part).
namespace RaldaRex
{
    public static class SetStringItem
    {
        public const int SLA_String_ProductDescription = (int)eSLAboutInfoType.eSLAInfoProgramDescr;
    }

    public enum AboutDialogConst
    {
        SLA_ModalMode = 0
    }
}
