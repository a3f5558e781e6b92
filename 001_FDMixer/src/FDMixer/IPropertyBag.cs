using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace FDMixer
	{
	/// <summary>
	/// I don't have adequate documentation on what this does.
	/// A read-writable property bag. A property bag is used to receive information from an object with IPersistPropertyBag.Save().
	/// </summary>
	[ComVisible(true), ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IPropertyBag
		{
		/// <summary>
		/// Read a named property
		/// </summary>
		/// <param name="propName">name of property to read</param>
		/// <param name="ptrVar">variant for property value</param>
		/// <param name="errorLog">pointer to an IErrorLog interface (can be null)</param>
		void Read([In] string propName, out object ptrVar, int errorLog);

		/// <summary>
		/// Write a named property
		/// </summary>
		/// <param name="propName">name of property to write</param>
		/// <param name="ptrVar">variant for property value</param>
		void Write([In] string propName, [In] ref object ptrVar);
		} // interface IPropertyBag
	} // namespace FDMixer
