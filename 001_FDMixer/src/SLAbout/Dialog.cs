/*
 * Wraps an about-dialog object created at run time, either a COM class looked up by its CLSID or,
 * under Mono, a managed class loaded by name. The object is reached only through casts to the
 * interfaces it may implement. The text properties are copied into the object inside Show, just
 * before the dialog opens, so they must be set before Show is called. Every failure to create,
 * cast or call ends quietly: Show returns false and SetAddInfo does nothing. Dispose releases a
 * COM object at most once.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SLAbout
{
    public class Dialog : IDisposable
    {
        private static readonly Guid CLSID = new Guid("92B01CAD-E832-4516-AE94-EB0BD965EDB6");

        private object _aboutObj;
        private bool disposed;

        public Dialog()
        {
            try
            {
                // Any creation failure is swallowed and leaves _aboutObj null. Show then returns
                // false and SetAddInfo does nothing.
                // Mono has no COM: there the stand-in co-class (stubs/RaldaRex) is created by name.
                _aboutObj = Type.GetType("Mono.Runtime") != null
                    ? Activator.CreateInstance(Type.GetType("RaldaRex.ShowAboutDlgClass, RaldaRex", true))
                    : Activator.CreateInstance(Marshal.GetTypeFromCLSID(CLSID));
            }
            catch
            {
            }
        }

        ~Dialog()
        {
            Dispose(false);
        }

		public string AboutDlgTitle { get; set; }
		public string ProgramName   { get; set; }
		public string VersionNum    { get; set; }
		public string ProgramDescr  { get; set; }
		public string CopyrightStr  { get; set; }
        public string CopyrightCompany { get; set; }

		public bool Show(IntPtr owner, bool showUserLicense)
        {
			IntPtr hInstance = IntPtr.Zero;
			
			try
			{
				// A dialog object that was never created and one without this interface both end
				// here with false.
				IShowAboutDlgDispatch aboutObj = _aboutObj as IShowAboutDlgDispatch;
                if (aboutObj == null)
                {
                    return false;
                }

				ISLAboutSetString stringObj = _aboutObj as ISLAboutSetString;

				if (stringObj != null)
				{
                    // Empty or null properties are skipped, leaving whatever the object already
                    // holds for that slot.
                    if (!string.IsNullOrEmpty(AboutDlgTitle))
                    {
                        stringObj.SetString((int)AdditionalString.AboutDlgTitle, AboutDlgTitle);
                    }
                    if (!string.IsNullOrEmpty(ProgramName))
                    {
                        stringObj.SetString((int)AdditionalString.ProgramName, ProgramName);
                    }
                    if (!string.IsNullOrEmpty(VersionNum))
                    {
                        stringObj.SetString((int)AdditionalString.VersionNum, VersionNum);
                    }
                    if (!string.IsNullOrEmpty(ProgramDescr))
                    {
                        stringObj.SetString((int)AdditionalString.ProgramDescr, ProgramDescr);
                    }
                    if (!string.IsNullOrEmpty(CopyrightStr))
                    {
                        stringObj.SetString((int)AdditionalString.CopyrightStr, CopyrightStr);
                    }
                    if (!string.IsNullOrEmpty(CopyrightCompany))
                    {
                        stringObj.SetString((int)AdditionalString.CopyrightCompany, CopyrightCompany);
                    }
				}

				// get an HINSTANCE to this module
				Type dialogClass = this.GetType();
				// The handle of the module that holds Dialog is passed along with the owner
				// window, and both are widened to 64-bit values for the call.
				hInstance = Marshal.GetHINSTANCE(dialogClass.Module);

				// The current UI culture's LCID, such as 1033 for en-US, is handed to the dialog
				// as its locale.
				int locale = Thread.CurrentThread.CurrentUICulture.LCID;

				aboutObj.ShowAboutDlg2(GetTopLevelWindow(owner).ToInt64(), hInstance.ToInt64(), AboutEngineControl.FDMixer, (showUserLicense ? LicenseDlg.withuserlicenseinfo : LicenseDlg.withoutuserlicenseinfo), locale);
			}
			catch
			{
				// Any exception from setting strings or showing the dialog is turned into false.
				return false;
			}

			return true;
		}

		public void SetAddInfo(string bstrAddInfo, string bstrButton, string bstrCaption)
		{
			// The call is skipped when the object was not created or lacks this interface.
			ISLAboutAddInfo aboutObj = _aboutObj as ISLAboutAddInfo;

			if (aboutObj != null)
			{
				aboutObj.SetAddInfo(bstrAddInfo, bstrButton, bstrCaption);
			}
		}

		/// <summary>
		/// Returns the given handle unchanged; Show passes its owner through here.
		/// </summary>
		private IntPtr GetTopLevelWindow(IntPtr wnd)
        {
            IntPtr ret = wnd;
            return ret;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running a second release pass after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The flag turns repeated calls into no-ops; Dispose and the finalizer take the same
            // release path.
            if (!this.disposed)
            {
                if (_aboutObj != null)
                {
                    // Only a COM object is released; Mono's stand-in is a managed one.
                    if (Marshal.IsComObject(_aboutObj))
                    {
                        Marshal.ReleaseComObject(_aboutObj);
                    }
                    _aboutObj = null;
                }

                this.disposed = true;
            }
        }

        #endregion
    }
}
