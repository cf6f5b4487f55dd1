/*
 * Names two uses a configuration can have: at restart, or while running.
 */
namespace EVDEVAN.Core.Service
{
	public enum ConfigurationUse : byte
	{
		Restart,
		Running
	}
}
