using System.Collections.ObjectModel;

namespace EVDEVAN.Core.WPF
{
	/// <summary>
	/// A strongly-typed collection of <see cref="ColumnarControl"/> instances.
	/// </summary>
	public class ColumnarControlCollection : Collection<ColumnarControl>
	{
    }
}
