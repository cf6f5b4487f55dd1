using System;

namespace EVDEVAN.Protocol.Emulation.T27
{
	/// <summary>
	/// Bit assignments for byte 2.
	/// </summary>
	[Flags]
	public enum Byte2 : byte
	{
		///<summary>No vertical motion</summary>
		b2_no_lf		= 0x01,		
		///<summary>No horizontal motion</summary>
		b2_no_cr		= 0x02,	
		///<summary>Vertical Tabs</summary>
		b2_new_page		= 0x04,		
		///<summary>Vertical Tabs</summary>
		b2_skip_line	= 0x08,		
		///<summary>Horizontal Tabs</summary>
		b2_space		= 0x10,		
		///<summary>Carriage keyboard locked</summary>
		b2_blocked		= 0x20,		
		///<summary>Horizontal Motion before char</summary>
		b2_motion_before= 0x40,		
		///<summary>Horizontal tab</summary>
		b2_tab			= 0x80,		
	}
}
