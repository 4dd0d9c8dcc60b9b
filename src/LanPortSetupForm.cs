/*
 * Dialog for editing a LAN port's settings held on a parameter server. The constructor's bLocal
 * and bRemote flags decide which parameter proxies are created and which controls are visible;
 * InitializeParameters then binds every created proxy to a path under the port, hooks change
 * events and starts polling. Port and local IP values go through attached controls, while remote
 * IP and mode are copied by event handlers in both directions. Apply and OK commit the set and,
 * where those proxies exist, copy the remote IP to a second path and raise a reinitialize flag;
 * the Apply button tracks whether uncommitted changes remain.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;

namespace Lornevia.SensorIoManagement.PortSetup 
{
	public class LanPortSetupForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Appended to the path prefix to form each parameter's full name, e.g.
		/// SensorIOControl/HWPortManager/LAN1/LOCAL PORT for port LAN1.
		/// </summary>
		private const string LocalPortString			= "LOCAL PORT";
		private const string RemotePortString			= "REMOTE PORT";
		private const string RemoteIPString				= "REMOTE IP ADDRESS";
		private const string LocalIPString				= "LOCAL IP ADDRESS";
		private const string CommunicationModeString	= "MODE";
		private const string AvailableIPAddressesString = "AvailableIPAddresses";

		// GUI parameters
		private GUIStringParameter	localPort;
		private GUIStringParameter	localIP;
		private GUIStringParameter	remotePort;
		private StringParameterProxy remoteIP;
		private GUIIntParameter communicationMode;
		private StringParameterProxy availableIPAddresses;
		/// <summary>
		/// Written with 1 after each commit in the remote-only layout; null in every other layout.
		/// </summary>
		private IntParameterProxy reinitializeCommunication;

		// Remote IP address that needs to be changed in the modul being monitored by this status monitor
		private StringParameterProxy secondRemoteIP;
     
		// The parameter set
		ParameterProxySet paramSet;

		// The help manager
		IHelpMgr helpManager;

		private System.Windows.Forms.NumericUpDown numericUpDownLocalPort;
		private System.Windows.Forms.Label labelLocalPort;
		private System.Windows.Forms.NumericUpDown numericUpDownRemotePort;
		private System.Windows.Forms.Label labelRemotePort;
		private System.Windows.Forms.ComboBox comboBoxLocalIP;
		private System.Windows.Forms.Label labelLocalIP;
		private System.Windows.Forms.Label labelRemoteIP;
		private System.Windows.Forms.Button buttonHelp;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonApply;
		private System.Windows.Forms.ComboBox comboBoxCommunicationMode;
		private System.Windows.Forms.Label labelCommunicationMode;
		private Lornevia.CommonAndInterfaces.Utility.IpAddressUserControl ipAddressUserControl1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;



		/// <summary>
		/// The flags give these layouts: bLocal alone yields local port and local IP; both yield
		/// local port, remote port, remote IP and local IP; bRemote alone swaps the local port for
		/// mode, the reinitialize flag and the second remote IP; neither yields local IP only. The
		/// proxies are created before InitializeParameters because it skips every null one.
		/// </summary>
		public LanPortSetupForm(string port, string serverApplication, object integrator, bool bLocal, bool bRemote, string secondSource)
		{
			// Create user parameters
			localIP						= new GUIStringParameter();
			availableIPAddresses		= new StringParameterProxy();
			if (bLocal)
				localPort				= new GUIStringParameter();
			
			if (bRemote)
			{
				remotePort				= new GUIStringParameter();
				remoteIP				= new StringParameterProxy();

				if (!bLocal)
				{
					communicationMode		= new GUIIntParameter();
					reinitializeCommunication= new IntParameterProxy();

					// Remote IP address that needs to be changed in the modul being monitored by this status monitor
					secondRemoteIP = new StringParameterProxy();
				}
			}

			//
			// Required for Windows Form Designer support
			//		
			InitializeComponent();

			if (bRemote)
			{
				// Subscribed only for remote layouts, because the handler writes through remoteIP,
				// which is null otherwise.
				ipAddressUserControl1.AddressChanged += new Lornevia.CommonAndInterfaces.Utility.IpAddressUserControl.AddressChangedEventHandler(ipAddressUserControl1_AddressChanged);
			}

			//Set which parameters that will be shown in the form according to what parameters the module supports
			numericUpDownLocalPort.Visible = bLocal;
			labelLocalPort.Visible = bLocal;

			comboBoxLocalIP.Visible = true;
			labelLocalIP.Visible = true;

			numericUpDownRemotePort.Visible = bRemote;
			labelRemotePort.Visible = bRemote;
			
			ipAddressUserControl1.Visible = bRemote;
			labelRemoteIP.Visible = bRemote;

			comboBoxCommunicationMode.Visible = bLocal == false && bRemote == true;
			labelCommunicationMode.Visible =	bLocal == false && bRemote == true;
			// Prefixes the resource title with the port name, so port LAN1 and title Setup give
			// "LAN1 Setup".
			this.Text = port + " " + this.Text;

			//
			// Get the parameter interfaces
			//
			// Get services from the integrator
			ServiceLocator serviceLocator = new ServiceLocator(integrator);
			// LocateService results are cast with as, so a missing service yields null;
			// buttonHelp_Click tolerates a null help manager, and parameterServer is handed on as
			// is.
			IParameterServer parameterServer = serviceLocator.LocateService(typeof(IParameterServer)) as IParameterServer;
			helpManager =  serviceLocator.LocateService(typeof(IHelpMgr)) as IHelpMgr;

			InitializeParameters(port, serverApplication, parameterServer, secondSource);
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LanPortSetupForm));
			this.numericUpDownLocalPort = new System.Windows.Forms.NumericUpDown();
			this.labelLocalPort = new System.Windows.Forms.Label();
			this.numericUpDownRemotePort = new System.Windows.Forms.NumericUpDown();
			this.labelRemotePort = new System.Windows.Forms.Label();
			this.labelLocalIP = new System.Windows.Forms.Label();
			this.buttonHelp = new System.Windows.Forms.Button();
			this.buttonApply = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.comboBoxLocalIP = new System.Windows.Forms.ComboBox();
			this.labelRemoteIP = new System.Windows.Forms.Label();
			this.comboBoxCommunicationMode = new System.Windows.Forms.ComboBox();
			this.labelCommunicationMode = new System.Windows.Forms.Label();
			this.ipAddressUserControl1 = new Lornevia.CommonAndInterfaces.Utility.IpAddressUserControl();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownLocalPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownRemotePort)).BeginInit();
			this.SuspendLayout();
			// 
			// numericUpDownLocalPort
			// 
            resources.ApplyResources(this.numericUpDownLocalPort, "numericUpDownLocalPort");
			this.numericUpDownLocalPort.Maximum = new decimal(new int[] {
																			65535,
																			0,
																			0,
																			0});
			this.numericUpDownLocalPort.Name = "numericUpDownLocalPort";
			// 
			// labelLocalPort
			// 
            resources.ApplyResources(this.labelLocalPort, "labelLocalPort");
			this.labelLocalPort.Name = "labelLocalPort";
			// 
			// numericUpDownRemotePort
			// 
            resources.ApplyResources(this.numericUpDownRemotePort, "numericUpDownRemotePort");
			this.numericUpDownRemotePort.Maximum = new decimal(new int[] {
																			 65535,
																			 0,
																			 0,
																			 0});
			this.numericUpDownRemotePort.Name = "numericUpDownRemotePort";
			// 
			// labelRemotePort
			// 
            resources.ApplyResources(this.labelRemotePort, "labelRemotePort");
			this.labelRemotePort.Name = "labelRemotePort";
			// 
			// labelLocalIP
			// 
            resources.ApplyResources(this.labelLocalIP, "labelLocalIP");
			this.labelLocalIP.Name = "labelLocalIP";
			// 
			// buttonHelp
			// 
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
			// 
			// buttonApply
			// 
            resources.ApplyResources(this.buttonApply, "buttonApply");
			this.buttonApply.Name = "buttonApply";
			this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
			// 
			// buttonCancel
			// 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonOK
			// 
            resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// comboBoxLocalIP
			// 
            resources.ApplyResources(this.comboBoxLocalIP, "comboBoxLocalIP");
			this.comboBoxLocalIP.Name = "comboBoxLocalIP";
			// 
			// labelRemoteIP
			// 
            resources.ApplyResources(this.labelRemoteIP, "labelRemoteIP");
			this.labelRemoteIP.Name = "labelRemoteIP";
			// 
			// comboBoxCommunicationMode
			// 
			this.comboBoxCommunicationMode.ForeColor = System.Drawing.SystemColors.WindowText;
			this.comboBoxCommunicationMode.Items.AddRange(new object[] {
            resources.GetString("comboBoxCommunicationMode.Items"),
            resources.GetString("comboBoxCommunicationMode.Items1")});
            resources.ApplyResources(this.comboBoxCommunicationMode, "comboBoxCommunicationMode");
			this.comboBoxCommunicationMode.Name = "comboBoxCommunicationMode";
			// 
			// labelCommunicationMode
			// 
            resources.ApplyResources(this.labelCommunicationMode, "labelCommunicationMode");
			this.labelCommunicationMode.Name = "labelCommunicationMode";
			// 
			// ipAddressUserControl1
			// 
			this.ipAddressUserControl1.IpAddress = "0.0.0.0";
            resources.ApplyResources(this.ipAddressUserControl1, "ipAddressUserControl1");
			this.ipAddressUserControl1.Name = "ipAddressUserControl1";
			// 
			// LanPortSetupForm
			// 
            resources.ApplyResources(this, "$this");
			this.Controls.Add(this.ipAddressUserControl1);
			this.Controls.Add(this.labelCommunicationMode);
			this.Controls.Add(this.comboBoxCommunicationMode);
			this.Controls.Add(this.labelRemoteIP);
			this.Controls.Add(this.comboBoxLocalIP);
			this.Controls.Add(this.buttonHelp);
			this.Controls.Add(this.buttonApply);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.labelLocalIP);
			this.Controls.Add(this.labelRemotePort);
			this.Controls.Add(this.numericUpDownRemotePort);
			this.Controls.Add(this.labelLocalPort);
			this.Controls.Add(this.numericUpDownLocalPort);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LanPortSetupForm";
			this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownLocalPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownRemotePort)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion


		private void InitializeParameters(string port, string serverApplication, object parameterServer, string secondSource)
		{
			paramSet = new ParameterProxySet(parameterServer);
			string source = "SensorIOControl/HWPortManager/";		

			if (availableIPAddresses != null)
			{
				// The list of selectable local addresses lives under the manager itself, not under
				// a port, so it is bound before the port name is appended.
				paramSet.Add(availableIPAddresses.Initialize(source + AvailableIPAddressesString));
				availableIPAddresses.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(this.AvailableIPAddressesChanged);
			}

			// For port LAN1 the prefix becomes SensorIOControl/HWPortManager/LAN1/. It also
			// replaces secondSource when that is null or at most one character long, so mode,
			// second remote IP and the reinitialize flag then sit under the same port.
			source = source + port + "/";

			// Check null reference
			if(secondSource == null)
				secondSource = source;

			// Check for empty string
			if(secondSource.Length <= 1)
				secondSource = source;

			if (remotePort != null)
			{
				paramSet.Add(remotePort.Initialize(source + RemotePortString));
				remotePort.Attach(numericUpDownRemotePort);
			}

			if (localPort != null)
			{
				paramSet.Add(localPort.Initialize(source + LocalPortString));
				localPort.Attach(numericUpDownLocalPort);
			}

			// Remote IP is not attached to a control; server values reach the address control
			// through RemoteIPChanged, and user edits return through AddressChanged and
			// GetIPValue.
			if (remoteIP != null)
			{
				paramSet.Add(remoteIP.Initialize(source + RemoteIPString));
				remoteIP.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(this.RemoteIPChanged);
			}

			if (localIP != null)
			{
				paramSet.Add(localIP.Initialize(source + LocalIPString));
				localIP.Attach(comboBoxLocalIP);
			}
			if (communicationMode != null)
			{
				// Mode and the two parameters below use secondSource, which can name another path
				// than the port's own parameters.
				paramSet.Add(communicationMode.Initialize(secondSource + CommunicationModeString));
				communicationMode.Attach(comboBoxCommunicationMode);

				communicationMode.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(this.CommunicationModeChanged);
				// Both directions are wired: server values set the combo's index, and the user's
				// selection is written back with SetValue.
				comboBoxCommunicationMode.SelectedValueChanged += new EventHandler(comboBoxCommunicationMode_SelectedValueChanged);

				// Remote IP address that needs to be changed in the modul being monitored by this status monitor
				paramSet.Add(secondRemoteIP.Initialize(secondSource + RemoteIPString));

				paramSet.Add(reinitializeCommunication.Initialize(secondSource + "ReinitializeCommunication"));
			}

			// Subscribed before PollValues, so the Apply button follows state changes from the
			// first poll on.
			paramSet.StateChanged += new ParameterProxySet.StateChangeEventHandler(ParameterSetStateChanged);
			paramSet.PollValues(serverApplication);
		}
	
		private void GetIPValue()
		{
			remoteIP.SetValue(ipAddressUserControl1.IpAddress);
		}
		
		private void TerminateParameters()
		{
			// Detaches the Apply-button handler before terminating the set, so a state change
			// raised while terminating does not reach the form.
			paramSet.StateChanged -= new ParameterProxySet.StateChangeEventHandler(ParameterSetStateChanged);
			paramSet.Terminate();
		}

		public void AvailableIPAddressesChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
		{
			string[] addresses = args.parameterValue.ToString().Split(',');

			comboBoxLocalIP.Items.Clear();
			foreach (string ip in addresses)
			{
				comboBoxLocalIP.Items.Add(ip);
			}
		}
		private void ParameterSetStateChanged(object sender, System.EventArgs e)
		{
			// Apply is enabled only while the set reports changes not yet accepted.
			buttonApply.Enabled = paramSet.HasChanges();
		}

		/// <CommunicationModeChanged>
		/// The communication mode for the given port has been changed.
		/// </CommunicationModeChanged>
		private void CommunicationModeChanged(object sender, ParameterProxy.ValueChangeEventArgs e)
		{
			// Update dropdown-menu
			comboBoxCommunicationMode.SelectedIndex = (Int32) e.parameterValue;
		}

		/// <comboBoxCommunicationMode_SelectedValueChanged>
		/// The user hes changed communication mode.
		/// </comboBoxCommunicationMode_SelectedValueChanged>
		private void comboBoxCommunicationMode_SelectedValueChanged(object sender, EventArgs e)
		{
			// Update parameter
			communicationMode.SetValue(comboBoxCommunicationMode.SelectedIndex);
		}
		/// <RemoteIPChanged>
		/// The remote IP address has been changed.
		/// </RemoteIPChanged>
		private void RemoteIPChanged(object sender, ParameterProxy.ValueChangeEventArgs e)
		{
			// Any exception from the address control, e.g. for a value it rejects, is swallowed,
			// leaving the previous address shown.
			try
			{
			    ipAddressUserControl1.IpAddress = e.parameterValue.ToString();
			}
			catch (Exception)
			{
			}
		}

		private void buttonApply_Click(object sender, System.EventArgs e)
		{
			// The remote IP is copied to the second path before AcceptChanges, so both are
			// committed together; secondRemoteIP exists only in the remote-only layout.
			if (secondRemoteIP != null)
				secondRemoteIP.SetValue(remoteIP.GetValue());

			paramSet.AcceptChanges();
			
			// tell hwport to reinitialize....
			if (reinitializeCommunication != null)
			{
				// Set after AcceptChanges, so the flag is written once the other values have been
				// committed.
				reinitializeCommunication.Set(1);
			}
			// Recomputed directly after the commit rather than waiting for a StateChanged event.
			buttonApply.Enabled = paramSet.HasChanges();
		}

		private void buttonHelp_Click(object sender, System.EventArgs e)
		{
			if(helpManager != null)
			{
				helpManager.ShowHelp(this, "xxx_lan_port_setup.html");									  
			}
		}

		/// <summary>
		/// Runs the same commit sequence as Apply, then closes.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// Accept changes
			if (secondRemoteIP != null)
				secondRemoteIP.SetValue(remoteIP.GetValue());

			paramSet.AcceptChanges();

			// tell hwport to re-initialize....
			if (reinitializeCommunication != null)
			{
				reinitializeCommunication.Set(1);
			}

			DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Closes without AcceptChanges, so pending edits in the set are not committed by this
		/// dialog.
		/// </summary>
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = System.Windows.Forms.DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// Every edit of the address control is pushed to remoteIP at once.
		/// </summary>
		private void ipAddressUserControl1_AddressChanged(object sender, System.EventArgs args)
		{
			GetIPValue();
		}
	}
}
