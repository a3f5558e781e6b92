/*
 * Wraps COM objects for GPI management, logging, resource holding, an about dialog and default
 * directories so that a failing call is caught and recorded instead of thrown. ErrInfo is the
 * shared base class. A wrapper becomes usable through ECreate, which creates a new coclass
 * instance, or through ECast, which casts an existing object to an interface. After that, each
 * wrapper method runs through Do, which checks validity, records the action and parameter text,
 * and runs the call inside Try. Try turns an exception into error state (text, flags, HRESULT) and
 * traces a report, which callers read through LastError, WasError and the IErrInfoExtensions
 * helpers. ComClose releases the COM object and marks the wrapper invalid, after which Do skips
 * every call.
 */
#pragma warning disable 1591
using System;
using System.Windows.Controls;
using System.Runtime.InteropServices;

using C = Common;

using SLGPISERVERDLib;
using SLLogDllLib;
using SLTOOLKITLib;
using RaldaRex;
using SLRegServiceLib;

using SLCommonWork;
using EvveVex;
using System.Windows;

namespace SLCommonWork {
namespace ComWrappers {

     /// <summary>
     /// Base for all wrappers below: holds the text of the most recent operation and its outcome,
     /// so a failure can be reported later without an exception reaching the caller.
     /// </summary>
     public class ErrInfo : IErrInfo {
          public string ErrorText;
          public string ActionText;
          public string ParamsText;
          public string TypeName;

          /// <summary>
          /// True only after a successful ECreate or ECast and until EClose runs; Do and CanDo
          /// refuse to call into COM while it is false.
          /// </summary>
          protected bool _Valid = false;
          /// <summary>
          /// Sticky flag: once any operation fails it stays true through later successful calls,
          /// until WasError is assigned.
          /// </summary>
          protected bool _WasError = false;
          /// <summary>
          /// Per-operation flag: ESetText clears it at the start of each operation, so it reflects
          /// only the most recent call.
          /// </summary>
          protected bool _LastError = false;
          /// <summary>
          /// 0 after ESetText. After a failure it is -1, or the HRESULT taken from the exception
          /// when the failure came through Try.
          /// </summary>
          protected int _Result = 0;

          public ErrInfo(string typename) {
               TypeName = typename;
          }

          public virtual object ComObject { get { return null; } }
          public bool Valid { get { return _Valid; } }
          /// <summary>
          /// Any assignment resets the sticky flag to false, whatever value is assigned.
          /// </summary>
          public bool WasError { get { return _WasError; } set { _WasError = false; } }
          public bool LastError { get { return _LastError; } }
          public int Result { get { return _Result; } }

          /// <summary>
          /// Runs the creation action only once: if the wrapper is already valid it returns true
          /// without creating again. Validity becomes whatever Try reports, so a constructor that
          /// throws leaves the wrapper invalid with the error recorded.
          /// </summary>
          protected bool ECreate(Action action) {
               if (_Valid) return true;

               ESetText("Create instance", null);
               return (_Valid = Try(action));
          }

          /// <summary>
          /// A null source object returns false without recording any text, so ActionText stays
          /// null and ErrorReport later says the instance was not created. This happens, for
          /// example, when the parent wrapper's creation failed.
          /// </summary>
          protected bool ECast(object obj, Action action) {
               if (_Valid) return true;
               if (obj == null) return false;

               ESetText("Query interface", null);
               return (_Valid = Try(action));
          }

          /// <summary>
          /// Does nothing on an invalid wrapper. A failing close is recorded under the action
          /// "Close instance", and the wrapper is marked invalid whether or not the action threw.
          /// </summary>
          protected void EClose(Action action) {
               if (!_Valid) return;
               try {
                    action();
               } catch (Exception e) {
                    ESetText("Close instance", null);
                    ESetError(e.Message, true);
               }
               _Valid = false;
          }

          /// <summary>
          /// Shared entry point for every wrapper method. On an invalid wrapper it returns false
          /// without running the action, so callers' out values keep their initial defaults, for
          /// example 0 from GetCountOfGPIs.
          /// </summary>
          protected bool Do(Action action, string actiontext = null, string paramstext = null) {
               if (!CanDo(actiontext, paramstext)) return false;
               return Try(action);
          }

          /// <summary>
          /// Records the action and parameter text before the call, so the trace scope and any
          /// error report name the operation that was attempted.
          /// </summary>
          protected bool CanDo(string actiontext = null, string paramstext = null) {
               if (!_Valid) return false;
               ESetText(actiontext, paramstext);
               return true;
          }

          /// <summary>
          /// Resets the per-operation state (LastError and Result) but not WasError; that
          /// difference is what separates the two flags.
          /// </summary>
          protected void ESetText(string actiontext, string paramstext) {
               _LastError = false;
               ActionText = actiontext;
               ParamsText = paramstext;
               _Result = 0;
          }

          /// <summary>
          /// Sets Result to -1 as a generic failure code. Try then replaces it with the exception's
          /// HRESULT.
          /// </summary>
          protected void ESetError(string text, bool trace = true) {
               ErrorText = text;
               _WasError = true;
               _LastError = true;
               _Result = -1;
               if (trace) Common.Trace.WriteLine(ErrorReport());
          }

          /// <summary>
          /// The Dump scope is named TypeName.ActionText(ParamsText), for example
          /// SLGPIMgr.GetGPIIndexByName(Main). Exceptions from the action or the scope are caught
          /// here, recorded and traced, and reported only through the false return value.
          /// </summary>
          protected bool Try(Action action) {
               try {
                    using (new Dump(String.Format("{0}.{1}({2})", TypeName, ActionText, ParamsText))) {
                         action();
                    }
               } catch (Exception e) {
                    ESetError(e.Message, true);
                    _Result = e.GetHResult();
                    return false;
               }
               return true;
          }

          /// <summary>
          /// A null ActionText means no operation was ever attempted, which happens when ECast
          /// received a null object.
          /// </summary>
          public string ErrorReport() {
               if (ActionText == null) return string.Format("{0} instance not created", TypeName);
               return string.Format("{0}.{1}({2}) failed:\n{3}", TypeName, ActionText, ParamsText, ErrorText);
          }

          public string ResultReport(string result) {
               return string.Format("{0}.{1}({2}) result:\n{3}", TypeName, ActionText, ParamsText, result);
          }

          /// <summary>
          /// Copies every piece of error state but always leaves the copy invalid, so a copy can be
          /// reported but never used to call COM.
          /// </summary>
          public void From(ErrInfo other) {
               ErrorText = other.ErrorText;
               ActionText = other.ActionText;
               ParamsText = other.ParamsText;
               TypeName = other.TypeName;
               _WasError = other.WasError;
               _LastError = other.LastError;
               _Result = other.Result;
               _Valid = false;
          }

          /// <summary>
          /// Produces a detached, invalid snapshot of this wrapper's last operation carrying a new
          /// error text. The constructor argument of null is replaced by From with this wrapper's
          /// TypeName. The original wrapper's state is not changed.
          /// </summary>
          public ErrInfo NewError(string text, bool trace = true) {
               ErrInfo copy = new ErrInfo(null);
               copy.From(this);
               copy.ESetError(text, trace);
               return copy;
          }

          /// <summary>
          /// EClose overwrites ActionText, ParamsText, ErrorText and Result if the release throws,
          /// so they are saved first and restored afterwards. The report then still describes the
          /// last real operation. WasError and LastError keep any flags set by a failed close.
          /// </summary>
          public void ComClose() {
               string action = ActionText, par = ParamsText, error = ErrorText;
               int result = _Result;
               EClose(() => { if (Marshal.IsComObject(ComObject)) Marshal.ReleaseComObject(ComObject); });
               ActionText = action;
               ParamsText = par;
               ErrorText = error;
               _Result = result;
          }

     }


     /// <summary>
     /// Helpers that work on any IErrInfo, routing reports to the trace or to a notification
     /// window.
     /// </summary>
     public static class IErrInfoExtensions {

          public static void TraceResult(this IErrInfo info, string result) {
               Common.Trace.WriteLine(info.ResultReport(result));
          }

          /// <summary>
          /// Uses the sticky flag, so it also reports a failure from an earlier call that later
          /// successful calls have not cleared.
          /// </summary>
          public static bool NotifyWasError (this IErrInfo info)
          {
               if (info.WasError) NotifyWindow.Error(info.ErrorReport());
               return info.WasError;
          } // NotifyWasError

          /// <summary>
          /// Reports only when the most recent operation failed.
          /// </summary>
          public static bool NotifyLastError (this IErrInfo info)
          {
               if (info.LastError) NotifyWindow.Error(info.ErrorReport());
               return info.LastError;
          } // NotifyLastError

          /// <summary>
          /// Returns null when the last operation succeeded, which lets callers test the report
          /// string directly.
          /// </summary>
          public static string ErrorReportOrNull(this IErrInfo info) {
               return info.LastError ? info.ErrorReport() : null;
          } // ErrorReportOrNull

     } // class IErrInfoExtensions

     /// <summary>
     /// Creates its own SLGPIMgr coclass instance. The cast wrappers below can be built from the
     /// object returned by ComObject or by the Create methods.
     /// </summary>
     public class Com_SLGPIMgr : ErrInfo {

          private ISLGPIMgr Com;

          public Com_SLGPIMgr() : base("SLGPIMgr") { 
               ECreate(() => Com = new SLGPIMgr());
          }

          public override object ComObject { get { return Com; } }

          /// <summary>
          /// The created GPI comes back as a plain object, meant to be passed to the Com_ISL...
          /// cast wrappers. On failure it is null.
          /// </summary>
          public void CreateGPIByIndex(int Index, out object ppIUnkGPI){
               object ret = null;
               Do(() => Com.CreateGPIByIndex(Index, out ret), "CreateGPIByIndex", Index.ToString());
               ppIUnkGPI = ret;
          }

          public void CreateGPIByName(string GPIName, out object ppIUnkGPI){
               object ret = null;
               Do(() => Com.CreateGPIByName(GPIName, out ret), "CreateGPIByName", GPIName);
               ppIUnkGPI = ret;
          }

          public void CreateGPIPropertyLinkByIndex(int Index, out object ppIUnkPropertyLink){
               object ret = null;
               Do(() => Com.CreateGPIPropertyLinkByIndex(Index, out ret), "CreateGPIPropertyLinkByIndex", Index.ToString());
               ppIUnkPropertyLink = ret;
          }

          public void GetCountOfGPIs(out int pCountOfGPIs){
               int ret = 0;
               Do(() => Com.GetCountOfGPIs(out ret), "GetCountOfGPIs");
               pCountOfGPIs = ret;
          }

          public void GetGPIIndexByName(string GPIName, out int pIndex){
               int ret = 0;
               Do(() => Com.GetGPIIndexByName(GPIName, out ret), "GetGPIIndexByName", GPIName);
               pIndex = ret;
          }

          /// <summary>
          /// On failure or on an invalid wrapper the outputs are null, CGPIType_Unknown and 0.
          /// </summary>
          public void GetGPIInfoByIndex(int Index, out string pGPIName, out CGPITypes pGPIType, out int pIsValid){
               string name = null;
               CGPITypes type = CGPITypes.CGPIType_Unknown;
               int valid = 0;
               Do(() => Com.GetGPIInfoByIndex(Index, out name, out type, out valid), "GetGPIInfoByIndex", Index.ToString());
               pGPIName = name;
               pGPIType = type;
               pIsValid = valid;
          }

          public void GetGPIInfoByName(string GPIName, out CGPITypes pGPIType, out int pIsValid){
               CGPITypes type = CGPITypes.CGPIType_Unknown;
               int valid = 0;
               Do(() => Com.GetGPIInfoByName(GPIName, out type, out valid), "GetGPIInfoByName", GPIName);
               pGPIType = type;
               pIsValid = valid;
          }

          /// <summary>
          /// The parameter text is built from the incoming index before the call runs, so a trace
          /// of a call started with pNextIndex 3 reads GetNextValidGPIInfo(3). After the call
          /// pNextIndex holds the value written by COM. On failure it stays 3, with a null name and
          /// CGPIType_Unknown.
          /// </summary>
          public void GetNextValidGPIInfo(ref int pNextIndex, out string pGPIName, out CGPITypes pGPIType) {
               string name = null;
               CGPITypes type = CGPITypes.CGPIType_Unknown;
               int index = pNextIndex;
               Do(() => Com.GetNextValidGPIInfo(ref index, ref name, ref type), "GetNextValidGPIInfo", index.ToString());
               pGPIName = name;
               pGPIType = type;
               pNextIndex = index;
          }

          /// <summary>
          /// Only GPIIndex goes into the parameter text; PageIndex does not appear in error
          /// reports. On failure the result is Guid.Empty.
          /// </summary>
          public void GetPropertyPageCLSIDByIndex(int GPIIndex, int PageIndex, out Guid pclsid){
               Guid id = Guid.Empty;
               Do(() => Com.GetPropertyPageCLSIDByIndex(GPIIndex, PageIndex, out id), "GetPropertyPageCLSIDByIndex", GPIIndex.ToString());
               pclsid = id;
          }

          public void GetPropertyPagesCountByIndex(int Index, out int pCount){
               int cnt = 0;
               Do(() => Com.GetPropertyPagesCountByIndex(Index, out cnt), "GetPropertyPagesCountByIndex", Index.ToString());
               pCount = cnt;
          }

          public void Rescan(int GPITypes_Mask){
               Do(() => Com.Rescan(GPITypes_Mask), "Rescan", GPITypes_Mask.ToString());
          }

     }


     /// <summary>
     /// Built by casting an existing object. If the object does not support the interface, the cast
     /// throws inside Try and the wrapper stays invalid.
     /// </summary>
     public class Com_ISLGPIMgr2 : ErrInfo {

          private ISLGPIMgr2 Com;

          public Com_ISLGPIMgr2(object obj) : base("ISLGPIMgr2") { 
               ECast(obj, () => Com = (ISLGPIMgr2)obj);
          }

          public override object ComObject { get { return Com; } }

          public void ShowConfigPagesByIndex2(int Index, ulong hwnd){
               Do(() => Com.ShowConfigPagesByIndex2(Index, hwnd), "ShowConfigPagesByIndex2", Index.ToString() );
          }

          public void ShowConfigPagesByName2(string GPIName, ulong hwnd){
               Do(() => Com.ShowConfigPagesByName2(GPIName, hwnd), "ShowConfigPagesByName2", GPIName);
          }

     }


     public class Com_ISLGPIMgrAddInfo : ErrInfo {

          private ISLGPIMgrAddInfo Com;

          public Com_ISLGPIMgrAddInfo(object obj) : base("ISLGPIMgrAddInfo") { 
               ECast(obj, () => Com = (ISLGPIMgrAddInfo)obj);
          }

          public override object ComObject { get { return Com; } }

          public void GetAddInfo(int GPIIndex, CGPIAddInfoType AddInfoIndex, out string pVal){
               string val = null;
               Do(() => Com.GetAddInfo(GPIIndex, AddInfoIndex, out val), "GetAddInfo", GPIIndex.ToString());
               pVal = val;
          }

          public void GetAddInfoByName(string GPIName, CGPIAddInfoType AddInfoIndex, out string pVal){
               string val = null;
               Do(() => Com.GetAddInfoByName(GPIName, AddInfoIndex, out val), "GetAddInfoByName", GPIName);
               pVal = val;
          }

     }


     /// <summary>
     /// Cast wrapper for an input GPI object, such as one returned by
     /// Com_SLGPIMgr.CreateGPIByIndex.
     /// </summary>
     public class Com_ISLInputGPI : ErrInfo {

          private ISLInputGPI Com;

          public Com_ISLInputGPI(object obj) : base("ISLInputGPI") { 
               ECast(obj, () => Com = (ISLInputGPI)obj);
          }

          public override object ComObject { get { return Com; } }

          public void GetEventsNames(out string pUpEventName, out string pDownEventName){
               string up = null, down = null;
               Do(() => Com.GetEventsNames(out up, out down), "GetEventsNames");
               pUpEventName = up;
               pDownEventName = down;
          }

          /// <summary>
          /// The COM method takes ref arguments, so the locals start at 0. Those zeros are what the
          /// caller receives when the call fails or is skipped.
          /// </summary>
          public void GetStats(out int pCountUp, out int pCountDown, out int pCurrentStateUp){
               int up = 0, down = 0, state = 0;
               Do(() => Com.GetStats(ref up, ref down, ref state), "GetStats");
               pCountUp = up;
               pCountDown = down;
               pCurrentStateUp = state;
          }

     }


     public class Com_ISLInputGPITime : ErrInfo {

          private ISLInputGPITime Com;

          public Com_ISLInputGPITime(object obj) : base("ISLInputGPITime") { 
               ECast(obj, () => Com = (ISLInputGPITime)obj);
          }

          public override object ComObject { get { return Com; } }

          /// <summary>
          /// Both times default to 0 when the call fails or is skipped.
          /// </summary>
          public void GetLastChangeTime(out UInt32 pTimeInMsUp, out UInt32 pTimeInMsDown){
               UInt32 up = 0, down = 0;
               Do(() => Com.GetLastChangeTime(out up, out down), "GetLastChangeTime");
               pTimeInMsUp = up;
               pTimeInMsDown = down;
          }

     }


     public class Com_ISLOutputGPI : ErrInfo {

          private ISLOutputGPI Com;

          public Com_ISLOutputGPI(object obj) : base("ISLOutputGPI") { 
               ECast(obj, () => Com = (ISLOutputGPI)obj);
          }

          public override object ComObject { get { return Com; } }

          public void GetState(out int pIsStateUp){
               int state = 0;
               Do(() => Com.GetState(out state), "GetState");
               pIsStateUp = state;
          }

          public void PulseState(int TimeInterval){
               Do(() => Com.PulseState(TimeInterval), "PulseState", TimeInterval.ToString());
          }

          public void SetState(int StateUp){
               Do(() => Com.SetState(StateUp), "SetState", StateUp.ToString());
          }

     }


     public class Com_ISLInputHandleGPI : ErrInfo {

          private ISLInputHandleGPI Com;

          public Com_ISLInputHandleGPI(object obj) : base("ISLInputHandleGPI") { 
               ECast(obj, () => Com = (ISLInputHandleGPI)obj);
          }

          public override object ComObject { get { return Com; } }

          /// <summary>
          /// All three bounds default to 0 on failure, so a caller cannot tell a failed call from a
          /// real range of 0 to 0 without checking LastError.
          /// </summary>
          public void GetInputHandleBounds(out int pMinValue, out int pMaxValue, out int pDefValue){
               int min = 0, max = 0, def = 0;
               Do(() => Com.GetInputHandleBounds(out min, out max, out def), "GetInputHandleBounds");
               pMinValue = min;
               pMaxValue = max;
               pDefValue = def;
          }

          public void GetInputHandleEventName(out string pEventName){
               string name = null;
               Do(() => Com.GetInputHandleEventName(out name), "GetInputHandleEventName");
               pEventName = name;
          }

          public void GetInputHandleValue(out int pCurrentValue){
               int value = 0;
               Do(() => Com.GetInputHandleValue(out value), "GetInputHandleValue");
               pCurrentValue = value;
          }

     }


     /// <summary>
     /// Creates its own SLLSLogSender instance. Methods that return values give null or 0 on
     /// failure.
     /// </summary>
     public class Com_SLLSLogSender : ErrInfo {

          private SLLSLogSender Com;

          public Com_SLLSLogSender() : base("SLLSLogSender") { 
               ECreate(() => Com = new SLLSLogSender());
          }

          public override object ComObject { get { return Com; } }

          public string GetOwner(){
               string ret = null;
               Do(() => ret = Com.GetOwner(), "GetOwner");
               return ret;
          }

          public string GetTypesList(){
               string ret = null;
               Do(() => ret = Com.GetTypesList(), "GetTypesList");
               return ret;
          }

          public int GetTypeStatus(string Type){
               int ret = 0;
               Do(() => ret = Com.GetTypeStatus(Type), "GetTypeStatus", Type);
               return ret;
          }

          public void Log(string Source, string Type, string Message){
               // The parameter text for the trace is built with SM from the source, type and
               // message.
               Do(() => Com.Log(Source, Type, Message), "Log", SM.New + Source - Type - Message);
          }

          public void SetOwner(string Owner){
               Do(() => Com.SetOwner(Owner), "SetOwner", Owner);
          }

     }


     /// <summary>
     /// Creates its own SLLSLogging instance. SetParent takes either a sender or another logging
     /// object as a plain object.
     /// </summary>
     public class Com_SLLSLogging : ErrInfo {

          private SLLSLogging Com;

          public Com_SLLSLogging() : base("SLLSLogging") { 
               ECreate(() => Com = new SLLSLogging());
          }

          public override object ComObject { get { return Com; } }

          public string GetAllSources(){
               string ret = null;
               Do(() => ret = Com.GetAllSources(), "GetAllSources");
               return ret;
          }

          /// <summary>
          /// Returns the sender as a plain object, or null on failure.
          /// </summary>
          public object GetSender(){
               object ret = null;
               Do(() => ret = Com.GetSender(), "GetSender");
               return ret;
          }

          public string GetSource(){
               string ret = null;
               Do(() => ret = Com.GetSource(), "GetSource");
               return ret;
          }

          public void Log(string Type, string Message){
               Do(() => Com.Log(Type, Message), "Log", SM.New + Type - Message);
          }

          public void SetParent(object ISLLSLogSenderOrISLLSLogging){
               Do(() => Com.SetParent(ISLLSLogSenderOrISLLSLogging), "SetParent");
          }

          public void SetSource(string Source){
               Do(() => Com.SetSource(Source), "SetSource", Source);
          }

     }


     /// <summary>
     /// Creates its own SLResourceHolder instance. Results come back as plain objects, null on
     /// failure.
     /// </summary>
     public class Com_SLResourceHolder : ErrInfo {

          private SLResourceHolder Com;

          public Com_SLResourceHolder() : base("SLResourceHolder") { 
               ECreate(() => Com = new SLResourceHolder());
          }

          public override object ComObject { get { return Com; } }

          public void FreeAllResources(){
               Do(() => Com.FreeAllResources(), "FreeAllResources");
          }

          public void GetResourceCallBack(object pSLResourceServerCallBack, out object ppSLResourceCallBack){
               object res = null;
               Do(() => Com.GetResourceCallBack(pSLResourceServerCallBack, out res), "GetResourceCallBack");
               ppSLResourceCallBack = res;
          }

          public void IsYourResourceCallBack(object pSLResourceCallBack){
               Do(() => Com.IsYourResourceCallBack(pSLResourceCallBack), "IsYourResourceCallBack");
          }

     }


     /// <summary>
     /// Creates one ShowAboutDlg instance and exposes two further interface views of that same
     /// object through AddInfo and SetString.
     /// </summary>
     public class Com_ShowAboutDlg : ErrInfo {

          private ShowAboutDlg Com;

          /// <summary>
          /// Cast wrappers over the same COM object held in Com. Each has its own error state, so a
          /// failure in one does not show up in this wrapper's LastError.
          /// </summary>
          public Com_ISLAboutAddInfo             AddInfo;
          public Com_ISLAboutSetString           SetString;

          public Com_ShowAboutDlg() : base("ShowAboutDlg") { 
               ECreate(() => Com = new ShowAboutDlg());
               // Runs after ECreate. If creation failed, Com is null and ECast returns false, so
               // both sub-wrappers stay invalid and report "instance not created".
               AddInfo           = new Com_ISLAboutAddInfo(Com);
               SetString         = new Com_ISLAboutSetString(Com);
          }

          /// <summary>
          /// None of the arguments go into the parameter text, so a failure report shows empty
          /// parentheses.
          /// </summary>
          public void ShowAboutDlg(int lParentHwnd, int lModuleHandle, int lIconID, int lUserLicenseRequire, int lLocale){
               Do(() => Com.ShowAboutDlg(lParentHwnd, lModuleHandle, lIconID, lUserLicenseRequire, lLocale), "ShowAboutDlg");
          }

     }


     public class Com_ISLAboutAddInfo : ErrInfo {

          private ISLAboutAddInfo Com;

          public Com_ISLAboutAddInfo(object obj) : base("ISLAboutAddInfo") { 
               ECast(obj, () => Com = (ISLAboutAddInfo)obj);
          }

          public void SetAddInfo(string bstrAddInfo, string bstrButton, string bstrCaption){
               Do(() => Com.SetAddInfo(bstrAddInfo, bstrButton, bstrCaption), "SetAddInfo");
          }

     }


     /// <summary>
     /// Strings are set by index. The named helpers below forward to SetString with fixed indexes,
     /// so their errors are recorded under the action SetString.
     /// </summary>
     public class Com_ISLAboutSetString : ErrInfo {

          private ISLAboutSetString Com;

          public Com_ISLAboutSetString(object obj) : base("ISLAboutSetString") { 
               ECast(obj, () => Com = (ISLAboutSetString)obj);
          }

          /// <summary>
          /// Parameter text is not recorded, so a report does not show which index failed.
          /// </summary>
          public void SetString(int lIndex, string bstrString){
               Do(() => Com.SetString(lIndex, bstrString), "SetString");
          }

          /// <summary>
          /// Uses index 0. A failure is reported as SetString, not under this method's name.
          /// </summary>
          public void SetAboutDlgTitle(string value){
               SetString(0, value);
          }

          public void SetCopyrightCompany(string value){
               SetString(5, value);
          }

          public void SetCopyrightStr(string value){
               SetString(4, value);
          }

          public void SetProductsList(string value){
               SetString(7, value);
          }

          public void SetProgramDescr(string value){
               SetString(3, value);
          }

          public void SetProgramName(string value){
               SetString(1, value);
          }

          public void SetRegisteredTo(string value){
               SetString(6, value);
          }

          public void SetSoftwareTitle(string value){
               SetString(8, value);
          }

          public void SetVersionNum(string value){
               SetString(2, value);
          }

     }


     /// <summary>
     /// Creates its own SLDefaultDirectories instance. Both getters return null when creation or
     /// the call fails.
     /// </summary>
     public class Com_SLDefaultDirectories : ErrInfo {

          private SLDefaultDirectories Com;

          public Com_SLDefaultDirectories() : base("SLDefaultDirectories") { 
               ECreate(() => Com = new SLDefaultDirectories());
          }

          public string GetDefaultDirectory(){
               string ret = null;
               Do(() => ret = Com.GetDefaultDirectory(), "GetDefaultDirectory");
               return ret;
          }

          public string GetSettingsDirectory(){
               string ret = null;
               Do(() => ret = Com.GetSettingsDirectory(), "GetSettingsDirectory");
               return ret;
          }

     }


}

}
