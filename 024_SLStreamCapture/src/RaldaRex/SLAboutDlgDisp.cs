/*
 * Declares COM interop types for an about dialog, bound by GUID to existing COM interfaces: one
 * sets indexed strings marshalled as BSTR, one dual interface has a single dispatched method, and
 * an enum numbers nine info kinds from 0 to 8.
 */
using System;
using System.Runtime.InteropServices;

namespace RaldaRex
{
	[ComImport]
	[Guid("E3608DE0-A4FC-4B80-B7DE-FF1E84885DA6")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISLAboutSetString
	{
		void SetString(
			[In]int lIndex,
			[In, MarshalAs(UnmanagedType.BStr)]string bstrString);
	};

	// Define the interface
	[Guid("D09CB827-1A1F-46E1-BDFE-92BD8D96D8E1")]
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IShowAboutDlgDispatch
	{
		/// <summary>
		/// DispId 1 fixes the dispatch ID that late-bound callers use, and the two handles are C#
		/// long, so they pass as 64-bit integers.
		/// </summary>
		[DispId(1)]
		void ShowAboutDlg2([In]long lParentHwnd, [In]long lModuleHandle, [In]int lIconID, [In]int lUserLicenseRequire, [In]int lLocale);

	};

	public enum eSLAboutInfoType
	{
		eSLAInfoAboutDlgTitle = 0,
		eSLAInfoProgramName = 1,
		eSLAInfoVersionNum = 2,
		eSLAInfoProgramDescr = 3,
		eSLAInfoCopyrightStr = 4,
		eSLAInfoCopyrightCompany = 5,
		eSLAInfoRegisteredTo =6,
		eSLAInfoProductsList = 7,
		eSLAInfoSoftwareTitle = 8

	};
}
