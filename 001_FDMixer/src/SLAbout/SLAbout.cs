using System;
using System.Runtime.InteropServices;
using SAI = SLAbout.ISLAboutAddInfo;
using SAS = SLAbout.ISLAboutSetString;

namespace SLAbout {
	/// <summary>
	/// Описывает значения, передаваемые в ISLAboutSetString.SetString
	/// </summary>
	public enum eSLAboutInfoType {
		/// <summary> Caption заголовка окна "О программе" </summary>
		eSLAInfoAboutDlgTitle,
		/// <summary> Название программы(для вывода в окне) </summary>
		eSLAInfoProgramName,
		/// <summary> Версия программы(для вывода в окне) </summary>
		eSLAInfoVersionNum,
		/// <summary> Описание программы(для вывода в окне) </summary>
		eSLAInfoProgramDescr,
		/// <summary> Заголовок возле иконки на форме "О программе", справа вверху</summary>
		eSLAInfoCopyrightStr,
		/// <summary> Название компании(для вывода в окне) </summary>
		eSLAInfoCopyrightCompany,
		/// <summary> Строка, куда зарегистрирована программа</summary>
		eSLAInfoRegisteredTo,
		/// <summary> Список продуктов, использующихся софтом, через разделитель точка с запятой ';'. Например: SL Title;SL CITL;SL LiveController; </summary>
		eSLAInfoProductsList,
		/// <summary>
		/// Values count up from zero in this order, and the index passed to SetString is taken from
		/// that order, so new entries go at the end.
		/// </summary>
		eSLAInfoSoftwareTitle,
		} // enum eSLAboutInfoType

	[
	Guid("E3608DE0-A4FC-4B80-B7DE-FF1E84885DA6"),
	TypeLibType(TypeLibTypeFlags.FNonExtensible),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
	]
	public interface ISLAboutSetString
		{
		/// <summary>
		/// lIndex takes an eSLAboutInfoType value cast to Int32.
		/// </summary>
		void SetString(Int32 lIndex, String bstrString);
		} // interface ISLAboutSetString

	[
	Guid("424ED810-EE03-4BC1-8058-E882B1C6E330"),
	TypeLibType(TypeLibTypeFlags.FNonExtensible),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
	]
	public interface ISLAboutAddInfo
		{
		void SetAddInfo(String bstrAddInfo, String bstrButton, String bstrCaption);
		} // interface ISLAboutAddInfo

	[
	Guid("D09CB827-1A1F-46E1-BDFE-92BD8D96D8E1"),
	TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual),
	InterfaceType(ComInterfaceType.InterfaceIsDual)
	]
	public interface IShowAboutDlgDispatch
		{
		/// <summary>
		/// A dual interface takes 64-bit window and module handles, so the values are not cut short
		/// on 64-bit processes.
		/// </summary>
		[DispId(1)]
		void ShowAboutDlg2(Int64 lParentHwnd, Int64 lModuleHandle, Int32 lIconID, Int32 lUserLicenseRequire, Int32 lLocale);
		} // interface IShowAboutDlgDispatch

	/// <summary>
	/// Declared IUnknown-only, so calls go through the vtable and the DispId is not used for
	/// dispatch.
	/// </summary>
	[
	Guid("8D578F9B-D703-4377-A3B3-A59CC0991AC7"),
	TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
	]
	public interface IShowAboutDlg
		{
		/// <summary>
		/// Takes 32-bit handles, which can only carry values that fit in 32 bits.
		/// </summary>
		[DispId(1610678272)]
		void ShowAboutDlg(Int32 lParentHwnd, Int32 lModuleHandle, Int32 lIconID, Int32 lUserLicenseRequire, Int32 lLocale);
		} // interface IShowAboutDlg
	} // namespace SLAbout
