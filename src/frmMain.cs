/*
 * Main window that starts the program: on load it hands control to GMaster.Initialize, and on
 * disposal it releases its component container before the base form.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace gex3
{
	/// <summary> Main form </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;

		public frmMain()
		{
			Initialize();
		}

		private void Initialize()
		{
			this.Name = "frm";
				
			this.ResumeLayout(false);
		}

		protected override void OnLoad(System.EventArgs e)
		{
			GMaster.Initialize();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) if(components != null) components.Dispose();
			base.Dispose( disposing );
		}
	}
}
