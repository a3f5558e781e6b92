using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Trinet.Networking
	{
	/// <summary>
	/// The shares of one computer, read with NetShareEnum (netapi32). Where that API does not
	/// exist (not Windows) or the computer can't be reached, the collection is empty.
	/// </summary>
	public class ShareCollection : ReadOnlyCollection<Share>
		{
		/// <param name="server">Computer name; null or empty for this machine.</param>
		public ShareCollection(string server) : base(Enumerate(server))
			{
			}

		/// <summary>The shares of this machine.</summary>
		public static ShareCollection LocalShares
			{
			get { return new ShareCollection(null); }
			}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SHARE_INFO_1
			{
			public string shi1_netname;
			public int shi1_type;
			public string shi1_remark;
			}

		[DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int NetShareEnum(string serverName, int level, out IntPtr bufPtr, int prefMaxLen,
			out int entriesRead, out int totalEntries, ref int resumeHandle);

		[DllImport("netapi32.dll")]
		private static extern int NetApiBufferFree(IntPtr buffer);

		private const int MAX_PREFERRED_LENGTH = -1;

		private static IList<Share> Enumerate(string server)
			{
			List<Share> list = new List<Share>();
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return list;
			IntPtr buf = IntPtr.Zero;
			try
				{
				int read, total, resume = 0;
				if (NetShareEnum(string.IsNullOrEmpty(server) ? null : server, 1, out buf, MAX_PREFERRED_LENGTH,
					out read, out total, ref resume) != 0)
					return list;
				int size = Marshal.SizeOf(typeof(SHARE_INFO_1));
				for (int i = 0; i < read; i++)
					{
					SHARE_INFO_1 si = (SHARE_INFO_1)Marshal.PtrToStructure(new IntPtr(buf.ToInt64() + i * size), typeof(SHARE_INFO_1));
					list.Add(new Share(server, si.shi1_netname, (ShareType)si.shi1_type, si.shi1_remark));
					}
				}
			catch (DllNotFoundException) { }
			catch (EntryPointNotFoundException) { }
			finally
				{
				if (buf != IntPtr.Zero)
					NetApiBufferFree(buf);
				}
			return list;
			}
		} // class ShareCollection
	} // namespace Trinet.Networking
