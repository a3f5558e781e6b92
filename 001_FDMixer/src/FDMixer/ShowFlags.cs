using System;

namespace FDMixer
	{
	/// <summary>
	/// Описывает, какие данных печатать в диагностическом логе
	/// </summary>
	/// <remarks>
	/// Строки даны по убыванию полезности
    /// </remarks>
	[Flags]
	public enum ShowFlags {
		None = 0,
		Name        = 0b00_0001, // name, shown first (list of videoclips) - slots
		Source      = 0b00_0010, // unc, file or videoin 
		/// <summary>
		/// Kept out of the default set because its GUID values give no useful match.
		/// </summary>
		Description = 0b00_0100, // turned off, as that contains simple GUIDs that match notiong
		Hotkey      = 0b00_1000, // same
		GPI         = 0b01_0000, // short match with network uncs 
		/// <summary>
		/// All is the union of the five flags; a new flag has to be added here too.
		/// </summary>
		All = 0b01_1111
		} // enum ShowFlags
	}
