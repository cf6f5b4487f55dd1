using EVDEVAN.Core.Net;

namespace EVDEVAN.Protocol
{
	/// <summary>
	/// Describes the common interface that all stations must have.
	/// </summary>
	public interface IStation
	{
		#region Properties
		byte CurrentCol { get; set; }
		byte CurrentRow { get; set; }
		byte Cols { get; }
		bool ColumnWrapped { get; }
		byte Rows { get; }
		bool RowWrapped { get; }
		string StationName { get; }
		#endregion

		#region Methods
		void CreateResponse();

		void FireStateChange(NetEnums.SocketChannelState new_state, System.Exception ex);

		/// <summary>
		/// The value returned is the column after the increment, as implemented by the station.
		/// </summary>
		byte IncCurrentCol();
		#endregion
	}
}
