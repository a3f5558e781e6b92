/*
 * Declares, by its GUID, a COM interface that locks and unlocks a software ID against a resource
 * holder object passed as IUnknown.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TitleSecurity
	{
	[
			ComImport,
			Guid ("36CCD3B9-6CB1-4D80-AA6A-0C8BB303C8F5"),
			InterfaceType(1) // 1 = IUnknown
	]
	public interface ISLTitleTargetLockSecurity
		{
		/// <summary>
		/// The lock outcome comes back in pLocked, and bExclusive is passed as an int flag.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void LockSoftwareID([In] UInt32 softwareID, [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkResourceHolder, [In] int bExclusive, out int pLocked);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void UnlockSoftwareID([In] UInt32 softwareID, [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkResourceHolder);
		} // interface ISLTitleTargetLockSecurity
	} // namespace TitleSecurity
