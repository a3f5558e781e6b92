/*
 * Declares a WCF service contract whose operations address ad-remover players by a string player
 * ID: device, signal and settings queries, path browsing, config and state access, error text and
 * preview images.
 */
using System.ServiceModel;

namespace TellaNex
{
	[ServiceContractAttribute]
	public interface ISLAdsRemove
	{
		[OperationContract]
		string GetDevices(int lcid);

		[OperationContract]
		string GetSignals(int lcid);

		[OperationContract]
		string GetSettings();

		[OperationContract]
		string Browse(string path, string filter);

		[OperationContract]
		bool SetConfig(string szPlayerID, string szConfig);

		[OperationContract]
		string GetConfig(string szPlayerID);

		[OperationContract]
		string GetState();

		[OperationContract]
		string GetError(string szPlayerID);

		[OperationContract]
		byte[] GetPreview(string szPlayerID, int nSourceType, ref uint nFrameIndex);

		[OperationContract]
		bool SetState(string szPlayerID, enumSLAdsRemoverState nState);
	}

	/// <summary>
	/// Player.SetState casts these values straight to the player library's state enum, so each
	/// number here must match that enum's value.
	/// </summary>
	public enum enumSLAdsRemoverState
	{
		None = 0,
		Bypass = 1,
		Live = 2,
		Task = 3,
		Error = 4
	};
}
