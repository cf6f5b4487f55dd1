namespace EVDEVAN.Protocol.UTS
{
	/// <summary>
	/// Describes the interface to the Listener configuration objects as needed by the
	/// DTPX component
	/// </summary>
	public interface IDTPXSessionConfiguration
	{
		#region Properties
		string ApplicationName { get; }
		string CallingTSAP { get; }
		string EndPoint { get; }
		/// <summary>
		/// Gabriel and HGS connections are separate flags, and either can be set for a session.
		/// </summary>
		bool IsGabrielConnection { get; }
		bool IsHGSConnection { get; }
		#endregion
	}
}
