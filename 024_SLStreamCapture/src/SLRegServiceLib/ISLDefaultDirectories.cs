using System;
using System.Runtime.InteropServices;

namespace SLRegServiceLib
{
	/// <summary>
	/// Vtable layout follows declaration order; keep both methods in this sequence.
	/// </summary>
	[ComImport]
	[Guid("BE10BA73-F6EB-4C16-B00D-E29FD93146F6")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISLDefaultDirectories
	{
		// Gets the default storage directory for the given product.  This method
		// should be called on the same thread that created the interface.
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetDefaultDirectory();

		// Gets the default settings directory for the given product.  This method
		// should be called on the same thread that created the interface.
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetSettingsDirectory();
	}
}
