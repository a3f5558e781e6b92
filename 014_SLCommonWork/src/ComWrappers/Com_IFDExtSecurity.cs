using FDExtSrvdLib;

namespace SLCommonWork.ComWrappers
{
  /// <summary>
  /// Wraps the software-ID licence locks of the video server manager.
  /// </summary>
  public class Com_IFDExtSecurity : ErrInfo
  {
    private IFDExtSecurity Com;
    public Com_IFDExtSecurity(object obj) : base("IFDExtSecurity")
    {
      ECast(obj, () => Com = (IFDExtSecurity)obj);
    }

    public override object ComObject => Com;

    /// <summary>
    /// pResult is 0 when the lock is refused or the call does not run.
    /// </summary>
    public void LockSoftwareID(uint SoftwareID, object pHolder, out int pResult)
    {
      int result = 0;
      Do(() => Com.LockSoftwareID(SoftwareID, pHolder, out result), "LockSoftwareID", SoftwareID.ToString());
      pResult = result;
    }

    public void UnlockSoftwareID(uint SoftwareID, object pHolder)
    {
      Do(() => Com.UnlockSoftwareID(SoftwareID, pHolder), "UnlockSoftwareID", SoftwareID.ToString());
    }
  }
}
