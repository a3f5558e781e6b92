using System;
using System.IO;

namespace Trinet.Networking
	{
	/// <summary>
	/// One shared resource of a computer, as NetShareEnum reports it.
	/// </summary>
	public class Share
		{
		public Share(string server, string netName, ShareType shareType, string remark)
			{
			Server = server ?? "";
			NetName = netName;
			ShareType = shareType;
			Remark = remark;
			}

		public string Server { get; private set; }
		public string NetName { get; private set; }
		public ShareType ShareType { get; private set; }
		public string Remark { get; private set; }

		/// <summary>
		/// A plain disk share (not an administrative or IPC one) holds files.
		/// </summary>
		public bool IsFileSystem
			{
			get { return ShareType == ShareType.Disk; }
			}

		/// <summary>
		/// UNC path of the share: \\server\name (this machine when Server is empty).
		/// </summary>
		public string Path
			{
			get { return @"\\" + (Server.Length == 0 ? Environment.MachineName : Server.TrimStart('\\')) + @"\" + NetName; }
			}

		/// <summary>
		/// The share's root folder, or null when the share holds no files.
		/// </summary>
		public DirectoryInfo Root
			{
			get { return IsFileSystem ? new DirectoryInfo(Path) : null; }
			}
		} // class Share
	} // namespace Trinet.Networking
