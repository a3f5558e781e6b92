// Stand-in for the maker's SLTOOLKITLib COM type library, which can't be had: the resource holder
// (an object that lock calls are made for; it hands out resource callbacks and knows its own) and
// the about dialog, which is the about-box stand-in of stubs/RaldaRex (the program is not
// registered). Only the members that the parts call are declared.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SLTOOLKITLib
{
    public interface ISLResourceHolder
    {
        void FreeAllResources();
        void GetResourceCallBack(object pSLResourceServerCallBack, out object ppSLResourceCallBack);
        void IsYourResourceCallBack(object pSLResourceCallBack);
    }

    /// <summary>
    /// Co-class interface of the holder, so that it can be created with new.
    /// </summary>
    [ComImport]
    [Guid("6684948B-420A-42FE-B887-212244DB3D7D")]
    [CoClass(typeof(SLResourceHolderClass))]
    public interface SLResourceHolder : ISLResourceHolder
    {
    }

    /// <summary>
    /// A resource callback: the server it was made for and the holder that made it.
    /// </summary>
    public class SLResourceCallBack
    {
        public readonly object Server;
        public readonly SLResourceHolderClass Holder;

        internal SLResourceCallBack(object server, SLResourceHolderClass holder)
        {
            Server = server;
            Holder = holder;
        }
    }

    public class SLResourceHolderClass : SLResourceHolder
    {
        private const int S_FALSE = 1;
        private readonly List<SLResourceCallBack> _callbacks = new List<SLResourceCallBack>();

        public void FreeAllResources()
        {
            _callbacks.Clear();
        }

        public void GetResourceCallBack(object pSLResourceServerCallBack, out object ppSLResourceCallBack)
        {
            var cb = new SLResourceCallBack(pSLResourceServerCallBack, this);
            _callbacks.Add(cb);
            ppSLResourceCallBack = cb;
        }

        /// <summary>
        /// Fails (S_FALSE) for a callback that this holder did not hand out or has freed.
        /// </summary>
        public void IsYourResourceCallBack(object pSLResourceCallBack)
        {
            if (!_callbacks.Contains(pSLResourceCallBack as SLResourceCallBack))
                throw new COMException("Not a callback of this holder", S_FALSE);
        }
    }

    public interface ISLAboutAddInfo
    {
        void SetAddInfo(string bstrAddInfo, string bstrButton, string bstrCaption);
    }

    /// <summary>
    /// Co-class interface of the about dialog; its one method has the type's name.
    /// </summary>
    [ComImport]
    [Guid("1DA3D1BB-5069-42D8-ACC4-3DA1FE6E5D55")]
    [CoClass(typeof(ShowAboutDlgClass))]
    public interface ShowAboutDlg
    {
        void ShowAboutDlg(int lParentHwnd, int lModuleHandle, int lIconID, int lUserLicenseRequire, int lLocale);
    }

    /// <summary>
    /// The about-box stand-in of stubs/RaldaRex (strings by slot, add-info, a plain dialog, "not
    /// registered"), under this library's interfaces.
    /// </summary>
    public class ShowAboutDlgClass : RaldaRex.ShowAboutDlgClass, ShowAboutDlg, ISLAboutAddInfo
    {
    }
}
