/*
 * Share type codes; Special needs unchecked because 0x80000000 exceeds int.MaxValue.
 */
namespace Trinet.Networking
	{
	[System.Flags]
	public enum ShareType : int
		{
		Disk        = 0x00000000,
		Printer     = 0x00000001,
		Device      = 0x00000002,
		IPC         = 0x00000003,
		Special     = unchecked((int)0x80000000),
		}
	} // namespace Trinet.Networking
