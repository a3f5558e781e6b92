/*
 * WPF application class; its constructor calls EvveVex.AppWork.StartMany(true).
 */
using System.Runtime.InteropServices;

namespace FDToolkit
{
	using System.Windows;
	using EvveVex;

	public partial class App : System.Windows.Application
	{
		/// <summary>
		/// Names come back as one ANSI BSTR marshalled to a string, plus their count.
		/// </summary>
		[DllImport("Interop.SLTitleHelper.dll", EntryPoint = "GetNamedRegionsListExt")]
		private static extern void GetNamedRegionsListExt(int MaxRegionCount, [Out, MarshalAs(UnmanagedType.AnsiBStr)] out string pNames, out int RegionsCount);

		public App()
		{
				EvveVex.AppWork.StartMany(true);
		}
	}
}
