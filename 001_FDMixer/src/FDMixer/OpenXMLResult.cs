using System.IO;

namespace FDMixer
	{
	/// <summary>
	/// Описывает, как происходит загрузка или создание XML документа
	/// </summary>
	public enum OpenXMLResult
		{
		oxr_OK = 0,
		/// <summary>
		/// A missing file still counts as a normal result, not an error.
		/// </summary>
		oxr_FileNotFound, // : File not found ACTUALLY IS NOT AN ERROR !!! 
		oxr_ElemNotFound, // : Document Element not found
		oxr_BadFormat, // : Bad file format (has no Document element)
		oxr_InitFailed, // : SettingsLite initialization failed
		} // enum OpenXMLResult

	public enum SourceType {
		NotSet = 0,
		/// <summary>
		/// Any file is accepted, including an empty one.
		/// </summary>
		File, // Even empty file will work !
		VideoIn, // What is accepted as video input
		Live // A live source; such buttons are always disabled
		} // enum SourceType
	} // namespace
