using System.Net.Sockets;
using EVDEVAN.Core.Log4Net;
using EVDEVAN.Protocol.Emulation;

namespace EVDEVAN.Protocol.Listeners
{
	/// <summary>
	/// Created by Listener
	/// Manages state transitions for a Listener - ensures that the Listener 
	/// is behaving as expected at all times.  
	/// </summary>
	public enum ListenerState
	{
		///<summary>
		///No Listener with the specified LTLocation exists on the system
		///Legal transitions are to Stopped
		///</summary>
		Unavailable,
		///<summary>
		///The Listener with the specified LTLocation is not running
		///Legal transitions are to Unavailable or Start
		///</summary>
		Stopped,
		///<summary>
		///The Listener with the specified LTLocation is running normally
		///Legal transitions are to Stop, Suspend, and Unavailable
		///</summary>
		Started,
		///<summary>
		///The Listener is blocked so no new connections will be accepted 
		///You cannot suspend a Stopped Listener.   Stopping a Suspended
		///Listener puts it into the Stopped state.  
		///Legal transitions are to Started, Stopped, and Unavailable.
		///</summary>
		Suspended
    }
}
