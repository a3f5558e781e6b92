using System;

namespace SLAbout
{
	/// <summary>
	/// The strings Dialog hands to ISLAboutSetString.SetString; each value is the
	/// eSLAboutInfoType index of the same slot.
	/// </summary>
	public enum AdditionalString
	{
		AboutDlgTitle = eSLAboutInfoType.eSLAInfoAboutDlgTitle,
		ProgramName = eSLAboutInfoType.eSLAInfoProgramName,
		VersionNum = eSLAboutInfoType.eSLAInfoVersionNum,
		ProgramDescr = eSLAboutInfoType.eSLAInfoProgramDescr,
		CopyrightStr = eSLAboutInfoType.eSLAInfoCopyrightStr,
		CopyrightCompany = eSLAboutInfoType.eSLAInfoCopyrightCompany,
	}

	/// <summary>
	/// Icon ids passed as lIconID of ShowAboutDlg2.
	/// </summary>
	public static class AboutEngineControl
	{
		public const int FDMixer = 1;
	}

	/// <summary>
	/// Values of lUserLicenseRequire of ShowAboutDlg2.
	/// </summary>
	public static class LicenseDlg
	{
		public const int withoutuserlicenseinfo = 0;
		public const int withuserlicenseinfo = 1;
	}
}
