using System;
using System.Windows;
using AWC = EvveVex.AppWork;
using System.Runtime.InteropServices;
 
namespace FDMixer
	{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
		{
		/// <summary>
		/// Construction calls AWC.StartMany(true) before any window opens, since App.xaml names
		/// MainWindow as the startup window; AppWork.Start then loads the saved settings and the
		/// chosen translation.
		/// </summary>
		public App()
			{
			AWC.StartMany(true);
			AWC.Start();
			} // App 

		[DllImport("Interop.SLTitleHelper.dll")]
		static extern void GetNamedRegionsListExt(Int32 MaxRegionCount,
			[MarshalAs(UnmanagedType.AnsiBStr)] out string pNames, out int RegionsCount); 
		} // class App  : Application
	} // namespace FDMixer
