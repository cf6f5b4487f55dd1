/*
 * Opens a window whose property grid, filling the client area, lists the given licence object's
 * properties.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EVDEVAN.Licensing
{
	/// <summary>
	/// Shows the fields of one licence.
	/// </summary>
	public class LicenseDisplay : Form
	{
		public LicenseDisplay(IKMSLicense license)
		{
			PropertyGrid fields = new PropertyGrid();
			fields.Dock = DockStyle.Fill;
			fields.ToolbarVisible = false;
			fields.SelectedObject = license;
			// license must not be null, because its Serial is read here for the title.
			Text = "License " + license.Serial;
			ClientSize = new Size(480, 420);
			Controls.Add(fields);
		}
	}
}
