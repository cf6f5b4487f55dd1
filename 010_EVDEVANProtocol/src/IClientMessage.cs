using EVDEVAN.Core.Queue;

namespace EVDEVAN.Protocol
{
	/// <summary>
	/// The public interface implemented by any Client Message class 
	/// </summary>
	public interface IClientMessage
	{
		#region Properties

		QSBDeque Message { get; }

		byte[] Bytes { get; }
		bool Expedite { get; }
		byte FunctionKey { get; }
		bool HoldOutput { get; set; }
		bool IsGeneratedMessage { get; }
		/// <summary>
		/// Settable so output flow flags can be changed after the message is built.
		/// </summary>
		bool RestartOutput { get; set; }
		#endregion
	}
}
