/*
 * Modal picker that fills a list box with the port names passed to its constructor, preselects the
 * first, and closes with DialogResult.OK or DialogResult.Cancel. Only OK copies the highlighted
 * name into selectedPort, and help is routed to the owning form's help manager.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Utility;

namespace Lornevia.SensorIoManagement.PortSetup 
{
	public class AddSerialPortForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set only by OK; stays null when the dialog is cancelled or nothing is selected.
		/// </summary>
		public string selectedPort;

		private System.Windows.Forms.ListBox listBoxComPorts;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button buttonHelp;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// An empty comPorts leaves the box empty and unselected; each element is cast to string by
		/// the foreach, so a non-string entry throws InvalidCastException.
		/// </summary>
		public AddSerialPortForm(ArrayList comPorts)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Load available COM ports
			//
			foreach(string s in comPorts)
			{
				listBoxComPorts.Items.Add(s);
			}
			// Setting SelectedIndex to 0 on an empty list would throw, hence the count check.
			if (listBoxComPorts.Items.Count > 0)
			{
				listBoxComPorts.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddSerialPortForm));
			this.listBoxComPorts = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonHelp = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listBoxComPorts
			// 
            resources.ApplyResources(this.listBoxComPorts, "listBoxComPorts");
			this.listBoxComPorts.Name = "listBoxComPorts";
			// 
			// label1
			// 
            resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// buttonHelp
			// 
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.Tag = "ek6_para_add_species.html";
			this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
			// 
			// buttonCancel
			// 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonOK
			// 
            resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// AddSerialPortForm
			// 
            resources.ApplyResources(this, "$this");
			this.Controls.Add(this.buttonHelp);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.listBoxComPorts);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddSerialPortForm";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);

		}
		#endregion
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// OK still returns DialogResult.OK when nothing is selected, so callers have to test
			// selectedPort for null rather than rely on the result alone.
			if (listBoxComPorts.SelectedItem != null)
				selectedPort = listBoxComPorts.SelectedItem.ToString(); 
			DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = System.Windows.Forms.DialogResult.Cancel;
			Close();
		}

		private void buttonHelp_Click(object sender, System.EventArgs e)
		{
			// The picker has no help manager of its own; the owning BaseForm's is used.
			BaseForm owner = Owner as BaseForm;
			// Help appears only if the dialog was shown with a BaseForm owner whose HelpManager is
			// set; otherwise the click does nothing. The topic name is the button's Tag.
			if(owner != null && owner.HelpManager != null)
				owner.HelpManager.ShowHelp(this, ((Button)sender).Tag.ToString());
		}
	}
}
