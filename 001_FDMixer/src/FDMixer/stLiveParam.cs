using System;

namespace FDMixer {
	/// <summary>
	/// Описывает живой параметр - имя и значение
	/// </summary>
	public struct stLiveParam {
		/// <summary>
		/// The name and the value are both kept as strings.
		/// </summary>
		public String ParamName, ParamVal;
		} // struct stLiveParam
	} // namespace FDMixer
