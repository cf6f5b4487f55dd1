/*
 * Declares a request type that holds no state and has only an empty parameterless constructor.
 */
namespace EVDEVAN.Licensing.Consumer
{
	public class LicenseRequest
	{
		public LicenseRequest()
		{
		}
	}
}
