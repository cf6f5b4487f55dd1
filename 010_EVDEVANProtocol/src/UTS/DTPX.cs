/*
 * Holds byte constants for the DTPX records that DTPXAssembler writes after TP0 CR, CC and DT
 * messages: the version bytes, the From and To record types, the end marker and the AU label
 * records. The private constructor keeps the class from being instantiated.
 */
using System.Reflection;
using EVDEVAN.Core.Log4Net;

namespace EVDEVAN.Protocol.UTS
{
	/// <summary>
	/// Summary description for DTPX.
	/// </summary>
	public class DTPX
	{

		public const byte DTPX_Version = 1;
		public const byte INT1_Version = 6;
		public const byte INT1_REPEAT_COUNT = 20;

		/// <value>Current default version to use for creation process.</value>
		public const byte DTPX_Ver = 1;

		public const byte DTPX_EndX = 0x8e;
		public const byte DTPX_AUf = 0xc8;
		public const byte DTPX_AUc = 0xc4;
		public const byte DTPX_AUl = 0xc2;
		public const byte DTPX_To = 0xF1;
		public const byte DTPX_From = 0xF2;
		private DTPX() 
			: base()
		{
		}

		protected static EvdevanLogger LogTrace = LoggerManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
