using System;

namespace EVDEVAN.Core.Service
{
	[Flags]
	public enum ConfigurationType : byte
	{
		None = 0,
		Service = 1,
		log4Net = 2,
		/// <summary>
		/// Equals Service | log4Net, so a caller can pass both flags in one value.
		/// </summary>
		log4NetAndService = 3,
		Application = 4,
		/// <summary>
		/// For operations that concern no configuration, such as a setting update.
		/// </summary>
		Unknown = 0x80
	}
}
