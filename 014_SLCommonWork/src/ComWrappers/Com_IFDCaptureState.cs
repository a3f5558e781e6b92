/*
 * Wraps an FDExtSrvdLib IFDCaptureState COM object. The constructor casts the given object through
 * ECast, and each query runs its COM call inside Do, labelled with the method name, then copies
 * the by-ref results into out parameters.
 */
using FDExtSrvdLib;

namespace SLCommonWork.ComWrappers
{
  public class Com_IFDCaptureState : ErrInfo
  {
    private FDExtSrvdLib.IFDCaptureState Com;
    public Com_IFDCaptureState(object obj) : base("IFDCaptureState")
    {
      ECast(obj, () => Com = (FDExtSrvdLib.IFDCaptureState)obj);
    }

    public override object ComObject => Com;

    public void GetInputState(out int pSignalExist, out int pDataExist, out double pFrameRate, out int pHasWSS)
    {
      // Locals are needed because a C# lambda cannot capture out parameters. They start at zero,
      // so the caller gets 0 for any value the COM call leaves unwritten.
      int sig = 0; int data = 0; int wss = 0; double rate = 0;
      Do(() => Com.GetInputState(ref sig, ref data, ref rate, ref wss), "GetInputState");
      pSignalExist = sig; pDataExist = data; pFrameRate = rate; pHasWSS = wss;
    }

    public void GetLastValidFrameInfo(out long pSystemTime)
    {
      long time = 0;
      Do(() => Com.GetLastValidFrameInfo(ref time), "GetLastValidFrameInfo");
      pSystemTime = time;
    }

    public void GetSelectedInputName(out string pCurrentInputName)
    {
      // Starts as null, so the caller receives null if the COM call never sets the name.
      string name = null;
      Do(() => Com.GetSelectedInputName(ref name), "GetSelectedInputName");
      pCurrentInputName = name;
    }


  }
}
