/*
 * Wraps an FDExtSrvdLib IFDExtMgrStatusReporting COM object, cast once in the constructor through
 * ECast. It forwards alarm, label and status updates to that object unchanged, running each call
 * inside Do with the method name as its label.
 */
using FDExtSrvdLib;

namespace SLCommonWork.ComWrappers
{
  public class Com_IFDExtMgrStatusReporting : ErrInfo
  {
    /// <summary>
    /// Assigned only by the constructor's cast, so it stays null if that cast does not complete.
    /// </summary>
    private FDExtSrvdLib.IFDExtMgrStatusReporting Com;
    public Com_IFDExtMgrStatusReporting(object obj) : base("IFDExtMgrStatusReporting")
    {
      ECast(obj, () => Com = (FDExtSrvdLib.IFDExtMgrStatusReporting)obj);
    }

    public override object ComObject => Com;

    public void ClearAlarm(string ObjectName, string SubCategory)
    {
      Do(() => Com.ClearAlarm(ObjectName, SubCategory), "ClearAlarm");
    }

    /// <summary>
    /// Both times are whole seconds passed straight through as int, with no conversion or range
    /// check here.
    /// </summary>
    public void SetAlarm(string ObjectName, string SubCategory, string Info, int EventStartTimeInSec, int TimeDurationInSec)
    {
      Do(() => Com.SetAlarm(ObjectName, SubCategory, Info, EventStartTimeInSec, TimeDurationInSec), "SetAlarm");
    }

    public void SetLabel(string ObjectName, string Label)
    {
      Do(() => Com.SetLabel(ObjectName, Label), "SetLabel");
    }

    public void SetStatus(string ObjectName, string StatusID)
    {
      Do(() => Com.SetStatus(ObjectName, StatusID), "SetStatus");
    }

  }
}
