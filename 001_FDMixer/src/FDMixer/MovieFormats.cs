using System.Linq;

namespace FDMixer
	{
	/// <summary>
	/// This is emum of possible movie (picture) formats
	/// Must be same as m_xxx constants in SLUniComDecoder (SLWinDecoder)
	/// </summary>
	public enum MovieFormats : uint // from SLUniCOmDecoder.h
		{
		MF_UYVY = 0,
		MF_YUY2 = 5,
		MF_BGR = 7,
		MF_BGRA = 8,
		/// <summary>
		/// All bits set marks an unset format, kept apart from UYVY, which is zero.
		/// </summary>
		MF_EMPTY = 0xFFFFFFFF, // default 
		} // enum MovieFormats

	/// <summary>
	/// Ranges: 0 to 99 mono, 100 and up stereo, 200 and up quadro; -1 means no audio.
	/// </summary>
	public enum AudioIDs // NOT flags as they are mutually exclusive .. !!!
		{
		//0..99 mono tracks; 100+ stereo; 200+ quadro
		NoAudio = -1, 
		Mono1 = 0, Mono2 = 1, Mono3 = 2, Mono4 = 3,
		Stereo1 = 100, Stereo2 = 101, 
		Quadro = 200
		} // enum AudioIDs
	} // namespace FDMixer
