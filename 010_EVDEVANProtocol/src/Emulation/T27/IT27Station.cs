namespace EVDEVAN.Protocol.Emulation.T27
{
	/// <summary>
	/// The plugin just has to call these methods and 
	/// we'll send the right stuff.
	/// </summary>
	public interface IT27Station : ITelnetStation
	{
		#region Plugin methods
		bool IsPrinter { get; }

		/// <summary>
		/// Changes to scrolling.
		/// </summary>
		bool IsScrolling { get; set; }

		/// <summary>
		/// Turns status line on/off.
		/// 0x00 - Copy platen off
		/// 0x01 - Copy platen on
		/// 0x02 - Same as 0x00
		/// 0x03 - Hoist platen off
		/// </summary>
		int StatusLineBits { get; set; }

		#endregion
		#region Assembler and Parser

		T27Assembler Assembler { get; }
		T27Parser Parser { get; }

		#endregion
	}
}
