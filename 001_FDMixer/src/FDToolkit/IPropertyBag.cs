/*
 * COM interface for reading and writing named properties as objects.
 */
using System;
using System.Runtime.InteropServices;

namespace FDToolkit
{

[ComImport]
[ComVisible(true)]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("55272A00-42CB-11CE-8135-00AA004BB851")]
public interface IPropertyBag
    {
	/// <summary>
	/// Member order fixes the COM vtable slots, so keep Read before Write.
	/// </summary>
	void Read([In] String propName, out object ptrVar, Int32 errorLog);

    void Write([In] String propName, [In] ref object ptrVar);
    }

}//namespace FDToolkit
