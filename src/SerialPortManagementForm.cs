/*
 * Windows Forms dialog that lists the serial and LAN ports a parameter server reports, shows each
 * port's settings and attached sensors, and sends create and delete commands back to the server.
 * Comma-separated lists of port and sensor names arrive through subscribed StringParameterProxy
 * values. Each change rebuilds the matching GlacialList rows and replaces the nested per-port or
 * per-sensor proxy objects. Those proxies subscribe to their own item's parameters and raise
 * ParameterChanged to fill in row columns. Every server callback is re-posted to the UI thread
 * with BeginInvoke before it touches controls or the proxy lists. The available COM port and IP
 * address lists are subscribed once, later, and drive the red/green row colouring and the Add
 * button state.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using GlacialComponents.Controls;

using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;

namespace Lornevia.SensorIoManagement.PortSetup
{
	/// <summary>
	/// User interface for managing serial and LAN ports
	/// </summary>
	[ProgId("Lornevia.PortSetup.SerialPortManagementForm")]
	[ComVisible(true)]
	[Guid("C2CF5BB4-DD78-4c71-A24B-F17AC090943E")]
	public class SerialPortManagementForm:BaseForm
	{
		private const string AvailableSerialPortsString = "AvailableSerialPorts";
		private const string AvailableLanPortsString = "AvailableLanPorts";
		private const string AvailableIPAddressesString = "AvailableIPAddresses";
		private const string AvailableComPortsString = "AvailableComPorts";
		private const string AvailableSensorsString = "AvailableSensors";

		/// <summary>
		/// Data source name handed to every subscription, command parameter and nested proxy, and
		/// to the setup and monitor dialogs.
		/// </summary>
		private string                                    serverApplicationPrefix = "Local";
		/// <summary>
		/// Set the first time the AvailableComPorts and AvailableIPAddresses parameters are
		/// subscribed; both code paths that subscribe them check it first, so that subscription
		/// happens at most once per form.
		/// </summary>
		private bool                                      subcribedOnResourceParameters;
		/// <summary>
		/// Main set holding the serial, LAN and sensor list parameters and, later, the resource
		/// lists; created in InitializeParameters and terminated in TerminateParameters.
		/// </summary>
		private ParameterProxySet                         paramSet;
		/// <summary>
		/// Comma-separated COM resource names; it joins paramSet only when the resource
		/// subscription runs, so the readers in this form check IsValid before GetValue.
		/// </summary>
		private StringParameterProxy                      availableComPorts = new StringParameterProxy();
		private StringParameterProxy                      availableSerialPorts = new StringParameterProxy();
		/// <summary>
		/// Command parameters are written with Set and never subscribed; CreatePort and DeletePort
		/// pick between the serial and LAN pair.
		/// </summary>
		private StringParameterProxy                      execute_CreateSerialPort = new StringParameterProxy();
		private StringParameterProxy                      execute_DeleteSerialPort = new StringParameterProxy();
		/// <summary>
		/// Comma-separated local IP addresses, compared with the Local IP column of each LAN row;
		/// subscribed together with availableComPorts.
		/// </summary>
		private StringParameterProxy                      availableIpAddresses = new StringParameterProxy();
		private StringParameterProxy                      availableLanPorts = new StringParameterProxy();
		private StringParameterProxy                      execute_CreateLanPort = new StringParameterProxy();
		private StringParameterProxy                      execute_DeleteLanPort = new StringParameterProxy();
		private StringParameterProxy                      availableSensors = new StringParameterProxy();
		private GroupBox										groupBox1;
		private GroupBox										groupBox2;
		private Button buttonAddSerialPort;
		private Button buttonRemoveSerialPort;
		private Button buttonRemoveLanPort;
		private Button buttonAddLanPort;
		/// <summary>
		/// Serial rows have seven sub-items: name, resource (COM port), baud rate, data bits,
		/// parity, protocol and sensors, used by index 0 to 6 throughout the handlers.
		/// </summary>
		private GlacialList                                   glacialListSerialPorts;
		private Button										buttonSetupSerialPort;
		/// <summary>
		/// LAN rows likewise have name, local IP, local port, remote IP, remote port, protocol and
		/// sensor at indexes 0 to 6.
		/// </summary>
		private GlacialList                                   glacialListLanPorts;
		private Button buttonSetupLanPort;

		// Description of existing Serial and Lan ports in the system
		private ArrayList serialPorts = new ArrayList();
		/// <summary>
		/// Each entry is a LanPortProxy whose LanPort equals column 0 of a LAN row.
		/// </summary>
		private ArrayList lanPorts = new ArrayList();
		/// <summary>
		/// SensorProxy objects whose PortNo values are matched against port names to build the
		/// sensor column of both lists.
		/// </summary>
		private ArrayList sensors = new ArrayList();
		private Button buttonMonitorSerialPort;
		private Button buttonMonitorLanPort;

		/// <summary>
		/// Constructor for designer
		/// </summary>
		public SerialPortManagementForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Disposes the designer components only when called from Dispose(), then lets BaseForm
		/// release its own resources.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		private System.ComponentModel.Container components = null;


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SerialPortManagementForm));
            GlacialComponents.Controls.GLColumn glColumn1 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn2 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn3 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn4 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn5 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn6 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn7 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn8 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn9 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn10 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn11 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn12 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn13 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn14 = new GlacialComponents.Controls.GLColumn();
            this.glacialListSerialPorts = new GlacialComponents.Controls.GlacialList();
            this.glacialListLanPorts = new GlacialComponents.Controls.GlacialList();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buttonMonitorSerialPort = new System.Windows.Forms.Button();
            this.buttonSetupSerialPort = new System.Windows.Forms.Button();
            this.buttonRemoveSerialPort = new System.Windows.Forms.Button();
            this.buttonAddSerialPort = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.buttonSetupLanPort = new System.Windows.Forms.Button();
            this.buttonRemoveLanPort = new System.Windows.Forms.Button();
            this.buttonAddLanPort = new System.Windows.Forms.Button();
            this.buttonMonitorLanPort = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonHelp
            // 
            resources.ApplyResources(this.ButtonHelp, "ButtonHelp");
            this.ButtonHelp.Tag = "er6_para_port_management.html";
            this.ButtonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // ButtonCancel
            // 
            resources.ApplyResources(this.ButtonCancel, "ButtonCancel");
            // 
            // ButtonApply
            // 
            resources.ApplyResources(this.ButtonApply, "ButtonApply");
            // 
            // ButtonOk
            // 
            resources.ApplyResources(this.ButtonOk, "ButtonOk");
            // 
            // glacialListSerialPorts
            // 
            this.glacialListSerialPorts.AllowColumnResize = true;
            this.glacialListSerialPorts.AllowMultiselect = false;
            this.glacialListSerialPorts.AlternateBackground = System.Drawing.Color.DarkGreen;
            this.glacialListSerialPorts.AlternatingColors = false;
            this.glacialListSerialPorts.AutoHeight = true;
            this.glacialListSerialPorts.BackColor = System.Drawing.SystemColors.ControlLightLight;
            glColumn1.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn1.ActiveControlItems")));
            glColumn1.CheckBoxes = false;
            glColumn1.ImageIndex = -1;
            glColumn1.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn1.Name = "Column1";
            glColumn1.Parent = this.glacialListSerialPorts;
            glColumn1.Text = "Name";
            glColumn1.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn1.Width = 100;
            glColumn2.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn2.ActiveControlItems")));
            glColumn2.CheckBoxes = false;
            glColumn2.ImageIndex = -1;
            glColumn2.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn2.Name = "Column2";
            glColumn2.Parent = this.glacialListSerialPorts;
            glColumn2.Text = "Resource";
            glColumn2.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn2.Width = 85;
            glColumn3.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn3.ActiveControlItems")));
            glColumn3.CheckBoxes = false;
            glColumn3.ImageIndex = -1;
            glColumn3.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn3.Name = "Column3";
            glColumn3.Parent = this.glacialListSerialPorts;
            glColumn3.Text = "Baudrate";
            glColumn3.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn3.Width = 70;
            glColumn4.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn4.ActiveControlItems")));
            glColumn4.CheckBoxes = false;
            glColumn4.ImageIndex = -1;
            glColumn4.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn4.Name = "Column9";
            glColumn4.Parent = this.glacialListSerialPorts;
            glColumn4.Text = "Data bits";
            glColumn4.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn4.Width = 85;
            glColumn5.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn5.ActiveControlItems")));
            glColumn5.CheckBoxes = false;
            glColumn5.ImageIndex = -1;
            glColumn5.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn5.Name = "Column10";
            glColumn5.Parent = this.glacialListSerialPorts;
            glColumn5.Text = "Parity";
            glColumn5.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn5.Width = 72;
            glColumn6.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn6.ActiveControlItems")));
            glColumn6.CheckBoxes = false;
            glColumn6.ImageIndex = -1;
            glColumn6.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn6.Name = "Column4";
            glColumn6.Parent = this.glacialListSerialPorts;
            glColumn6.Text = "Protocol";
            glColumn6.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn6.Width = 60;
            glColumn7.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn7.ActiveControlItems")));
            glColumn7.CheckBoxes = false;
            glColumn7.ImageIndex = -1;
            glColumn7.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn7.Name = "Column3x";
            glColumn7.Parent = this.glacialListSerialPorts;
            glColumn7.Text = "Sensor(s)";
            glColumn7.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn7.Width = 180;
            this.glacialListSerialPorts.Columns.AddRange(new GlacialComponents.Controls.GLColumn[] {
            glColumn1,
            glColumn2,
            glColumn3,
            glColumn4,
            glColumn5,
            glColumn6,
            glColumn7});
            this.glacialListSerialPorts.FocusedItem = null;
            this.glacialListSerialPorts.FullRowSelect = true;
            this.glacialListSerialPorts.GridColor = System.Drawing.Color.Gray;
            this.glacialListSerialPorts.GridLines = GlacialComponents.Controls.GLGridLines.None;
            this.glacialListSerialPorts.GridLineStyle = GlacialComponents.Controls.GLGridLineStyles.DotDash;
            this.glacialListSerialPorts.GridTypes = GlacialComponents.Controls.GLGridTypes.List;
            this.glacialListSerialPorts.HeaderHeight = 22;
            this.glacialListSerialPorts.HeaderStyle = GlacialComponents.Controls.GLHeaderStyles.Normal;
            this.glacialListSerialPorts.HeaderVisible = true;
            this.glacialListSerialPorts.HeaderWordWrap = false;
            this.glacialListSerialPorts.HotColumnIndex = -1;
            this.glacialListSerialPorts.HotColumnTracking = false;
            this.glacialListSerialPorts.HotItemIndex = -1;
            this.glacialListSerialPorts.HotItemTracking = false;
            this.glacialListSerialPorts.HotTrackingColor = System.Drawing.Color.LightGray;
            this.glacialListSerialPorts.ImageList = null;
            this.glacialListSerialPorts.ItemHeight = 17;
            this.glacialListSerialPorts.ItemWordWrap = false;
            resources.ApplyResources(this.glacialListSerialPorts, "glacialListSerialPorts");
            this.glacialListSerialPorts.MaxHeight = 17;
            this.glacialListSerialPorts.Name = "glacialListSerialPorts";
            this.glacialListSerialPorts.Selectable = true;
            this.glacialListSerialPorts.SelectedTextColor = System.Drawing.Color.White;
            this.glacialListSerialPorts.SelectionColor = System.Drawing.Color.DarkBlue;
            this.glacialListSerialPorts.ShowBorder = true;
            this.glacialListSerialPorts.ShowFocusRect = false;
            this.glacialListSerialPorts.SortIndex = 0;
            this.glacialListSerialPorts.Sorting = true;
            this.glacialListSerialPorts.SuperFlatHeaderColor = System.Drawing.Color.White;
            // 
            // glacialListLanPorts
            // 
            this.glacialListLanPorts.AllowColumnResize = true;
            this.glacialListLanPorts.AllowMultiselect = false;
            this.glacialListLanPorts.AlternateBackground = System.Drawing.Color.DarkGreen;
            this.glacialListLanPorts.AlternatingColors = false;
            this.glacialListLanPorts.AutoHeight = true;
            this.glacialListLanPorts.BackColor = System.Drawing.SystemColors.ControlLightLight;
            glColumn8.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn8.ActiveControlItems")));
            glColumn8.CheckBoxes = false;
            glColumn8.ImageIndex = -1;
            glColumn8.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn8.Name = "Column4";
            glColumn8.Parent = this.glacialListLanPorts;
            glColumn8.Text = "Name";
            glColumn8.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn8.Width = 100;
            glColumn9.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn9.ActiveControlItems")));
            glColumn9.CheckBoxes = false;
            glColumn9.ImageIndex = -1;
            glColumn9.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn9.Name = "Column5";
            glColumn9.Parent = this.glacialListLanPorts;
            glColumn9.Text = "Local IP";
            glColumn9.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn9.Width = 85;
            glColumn10.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn10.ActiveControlItems")));
            glColumn10.CheckBoxes = false;
            glColumn10.ImageIndex = -1;
            glColumn10.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn10.Name = "Column6";
            glColumn10.Parent = this.glacialListLanPorts;
            glColumn10.Text = "Local port";
            glColumn10.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn10.Width = 70;
            glColumn11.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn11.ActiveControlItems")));
            glColumn11.CheckBoxes = false;
            glColumn11.ImageIndex = -1;
            glColumn11.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn11.Name = "Column7";
            glColumn11.Parent = this.glacialListLanPorts;
            glColumn11.Text = "Remote IP";
            glColumn11.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn11.Width = 85;
            glColumn12.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn12.ActiveControlItems")));
            glColumn12.CheckBoxes = false;
            glColumn12.ImageIndex = -1;
            glColumn12.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn12.Name = "Column8";
            glColumn12.Parent = this.glacialListLanPorts;
            glColumn12.Text = "Remote port";
            glColumn12.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn12.Width = 72;
            glColumn13.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn13.ActiveControlItems")));
            glColumn13.CheckBoxes = false;
            glColumn13.ImageIndex = -1;
            glColumn13.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn13.Name = "Column2";
            glColumn13.Parent = this.glacialListLanPorts;
            glColumn13.Text = "Protocol";
            glColumn13.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn13.Width = 60;
            glColumn14.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn14.ActiveControlItems")));
            glColumn14.CheckBoxes = false;
            glColumn14.ImageIndex = -1;
            glColumn14.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn14.Name = "Column4x";
            glColumn14.Parent = this.glacialListLanPorts;
            glColumn14.Text = "Sensor";
            glColumn14.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn14.Width = 80;
            this.glacialListLanPorts.Columns.AddRange(new GlacialComponents.Controls.GLColumn[] {
            glColumn8,
            glColumn9,
            glColumn10,
            glColumn11,
            glColumn12,
            glColumn13,
            glColumn14});
            this.glacialListLanPorts.FocusedItem = null;
            this.glacialListLanPorts.FullRowSelect = true;
            this.glacialListLanPorts.GridColor = System.Drawing.Color.Gray;
            this.glacialListLanPorts.GridLines = GlacialComponents.Controls.GLGridLines.None;
            this.glacialListLanPorts.GridLineStyle = GlacialComponents.Controls.GLGridLineStyles.DotDash;
            this.glacialListLanPorts.GridTypes = GlacialComponents.Controls.GLGridTypes.List;
            this.glacialListLanPorts.HeaderHeight = 22;
            this.glacialListLanPorts.HeaderStyle = GlacialComponents.Controls.GLHeaderStyles.Normal;
            this.glacialListLanPorts.HeaderVisible = true;
            this.glacialListLanPorts.HeaderWordWrap = false;
            this.glacialListLanPorts.HotColumnIndex = -1;
            this.glacialListLanPorts.HotColumnTracking = false;
            this.glacialListLanPorts.HotItemIndex = -1;
            this.glacialListLanPorts.HotItemTracking = false;
            this.glacialListLanPorts.HotTrackingColor = System.Drawing.Color.LightGray;
            this.glacialListLanPorts.ImageList = null;
            this.glacialListLanPorts.ItemHeight = 17;
            this.glacialListLanPorts.ItemWordWrap = false;
            resources.ApplyResources(this.glacialListLanPorts, "glacialListLanPorts");
            this.glacialListLanPorts.MaxHeight = 17;
            this.glacialListLanPorts.Name = "glacialListLanPorts";
            this.glacialListLanPorts.Selectable = true;
            this.glacialListLanPorts.SelectedTextColor = System.Drawing.Color.White;
            this.glacialListLanPorts.SelectionColor = System.Drawing.Color.DarkBlue;
            this.glacialListLanPorts.ShowBorder = true;
            this.glacialListLanPorts.ShowFocusRect = false;
            this.glacialListLanPorts.SortIndex = 0;
            this.glacialListLanPorts.Sorting = true;
            this.glacialListLanPorts.SuperFlatHeaderColor = System.Drawing.Color.White;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buttonMonitorSerialPort);
            this.groupBox1.Controls.Add(this.buttonSetupSerialPort);
            this.groupBox1.Controls.Add(this.buttonRemoveSerialPort);
            this.groupBox1.Controls.Add(this.buttonAddSerialPort);
            this.groupBox1.Controls.Add(this.glacialListSerialPorts);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // buttonMonitorSerialPort
            // 
            resources.ApplyResources(this.buttonMonitorSerialPort, "buttonMonitorSerialPort");
            this.buttonMonitorSerialPort.Name = "buttonMonitorSerialPort";
            this.buttonMonitorSerialPort.Click += new System.EventHandler(this.buttonMonitorSerialPort_Click);
            // 
            // buttonSetupSerialPort
            // 
            resources.ApplyResources(this.buttonSetupSerialPort, "buttonSetupSerialPort");
            this.buttonSetupSerialPort.Name = "buttonSetupSerialPort";
            this.buttonSetupSerialPort.Click += new System.EventHandler(this.buttonSetupSerialPort_Click);
            // 
            // buttonRemoveSerialPort
            // 
            resources.ApplyResources(this.buttonRemoveSerialPort, "buttonRemoveSerialPort");
            this.buttonRemoveSerialPort.Name = "buttonRemoveSerialPort";
            this.buttonRemoveSerialPort.Click += new System.EventHandler(this.buttonRemoveSerialPort_Click);
            // 
            // buttonAddSerialPort
            // 
            resources.ApplyResources(this.buttonAddSerialPort, "buttonAddSerialPort");
            this.buttonAddSerialPort.Name = "buttonAddSerialPort";
            this.buttonAddSerialPort.Click += new System.EventHandler(this.buttonAddSerialPort_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.buttonMonitorLanPort);
            this.groupBox2.Controls.Add(this.buttonSetupLanPort);
            this.groupBox2.Controls.Add(this.buttonRemoveLanPort);
            this.groupBox2.Controls.Add(this.buttonAddLanPort);
            this.groupBox2.Controls.Add(this.glacialListLanPorts);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // buttonSetupLanPort
            // 
            resources.ApplyResources(this.buttonSetupLanPort, "buttonSetupLanPort");
            this.buttonSetupLanPort.Name = "buttonSetupLanPort";
            this.buttonSetupLanPort.Click += new System.EventHandler(this.buttonSetupLanPort_Click);
            // 
            // buttonRemoveLanPort
            // 
            resources.ApplyResources(this.buttonRemoveLanPort, "buttonRemoveLanPort");
            this.buttonRemoveLanPort.Name = "buttonRemoveLanPort";
            this.buttonRemoveLanPort.Click += new System.EventHandler(this.buttonRemoveLanPort_Click);
            // 
            // buttonAddLanPort
            // 
            resources.ApplyResources(this.buttonAddLanPort, "buttonAddLanPort");
            this.buttonAddLanPort.Name = "buttonAddLanPort";
            this.buttonAddLanPort.Click += new System.EventHandler(this.buttonAddLanPort_Click);
            // 
            // buttonMonitorLanPort
            // 
            resources.ApplyResources(this.buttonMonitorLanPort, "buttonMonitorLanPort");
            this.buttonMonitorLanPort.Name = "buttonMonitorLanPort";
            this.buttonMonitorLanPort.Click += new System.EventHandler(this.buttonMonitorLanPort_Click);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.Name = "SerialPortManagementForm";
            this.Controls.SetChildIndex(this.groupBox2, 0);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.ButtonHelp, 0);
            this.Controls.SetChildIndex(this.ButtonCancel, 0);
            this.Controls.SetChildIndex(this.ButtonApply, 0);
            this.Controls.SetChildIndex(this.ButtonOk, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Buttons are rearranged first, then InitializeParameters subscribes against
		/// ParameterServer; ReleaseServices undoes the subscriptions.
		/// </summary>
		protected override void AcquireServices(ServiceLocator loc, Object[] parameters)
		{
			//1) do static/initial stuff for user
			//2) Initialize the communication and parameters
			Initialize();
			InitializeParameters(ParameterServer);
		}

		/// <summary>
		/// After this runs, serialPorts, lanPorts and sensors are empty and every nested proxy has
		/// been released.
		/// </summary>
		protected override void ReleaseServices()
		{
			//0) Remove parameter subscription
			TerminateParameters();
		}
		#region Initialization

		private void Initialize()
		{
			//1) Set initial button values
			ButtonApply.Visible = false;
			ButtonCancel.Visible = false;
			// Only OK stays visible, moved into the Apply button's place; Apply still gets its
			// Enabled state from ParameterSetStateChanged.
			ButtonOk.SetBounds(ButtonApply.Bounds.Left,ButtonApply.Bounds.Top,ButtonApply.Bounds.Width,ButtonApply.Bounds.Height);
		}

		private void InitializeParameters(object srv)
		{
			// srv is the ParameterServer from BaseForm; the nested proxies later use the same
			// ParameterServer.
			paramSet = new ParameterProxySet(srv);

			// AvailableSerialPorts, AvailableLanPorts
			paramSet.Add(availableSerialPorts.Initialize("SensorIOControl/HWPortManager/AvailableSerialPorts"));
			paramSet.Add(availableLanPorts.Initialize("SensorIOControl/HWPortManager/AvailableLanPorts"));
			paramSet.Add(availableSensors.Initialize("SensorIOControl/AvailableSensors"));

			// Create/Delete SerialPort
			execute_CreateSerialPort.Initialize("SensorIOControl/HWPortManager/Execute_CreateSerialPort");
			// Command parameters stay out of paramSet, so its Subscribe and Terminate do not touch
			// them; each gets its own data source and server so that Set can reach the server.
			execute_CreateSerialPort.DataSource		= serverApplicationPrefix;       
			execute_CreateSerialPort.Server			= srv;

			execute_DeleteSerialPort.Initialize("SensorIOControl/HWPortManager/Execute_DeleteSerialPort");
			execute_DeleteSerialPort.DataSource		= serverApplicationPrefix;       
			execute_DeleteSerialPort.Server			= srv;

			// Create/Delete LanPort
			execute_CreateLanPort.Initialize("SensorIOControl/HWPortManager/Execute_CreateLanPort");
			execute_CreateLanPort.DataSource		= serverApplicationPrefix;       
			execute_CreateLanPort.Server			= srv;

			execute_DeleteLanPort.Initialize("SensorIOControl/HWPortManager/Execute_DeleteLanPort");
			execute_DeleteLanPort.DataSource		= serverApplicationPrefix;       
			execute_DeleteLanPort.Server			= srv;

			// Monitoring parameters
			availableSerialPorts.ValueChangeEvent   += new ParameterProxy.ValueChangeEventHandler(this.AvailableSerialPortsChanged);
			availableLanPorts.ValueChangeEvent   += new ParameterProxy.ValueChangeEventHandler(this.AvailableLanPortsChanged);
			// Handlers for the two resource lists are attached now, although those proxies are
			// initialized and subscribed only later, so their first values already reach
			// UpdateSerialPortStatus and UpdateLanPortStatus.
			availableComPorts.ValueChangeEvent   += new ParameterProxy.ValueChangeEventHandler(this.AvailableComPortsChanged);
			availableIpAddresses.ValueChangeEvent   += new ParameterProxy.ValueChangeEventHandler(this.AvailableIpAddressesChanged);
			availableSensors.ValueChangeEvent   += new ParameterProxy.ValueChangeEventHandler(this.AvailableSensorsChanged);

			// Start subscription
			paramSet.StateChanged   += new ParameterProxySet.StateChangeEventHandler(this.ParameterSetStateChanged);
			// Subscribe comes after all handlers and the state handler are attached, so the first
			// delivered values find them in place.
			paramSet.Subscribe(serverApplicationPrefix);
		}

		/// <summary>
		/// Port and sensor proxies are released before the set is terminated, and the lists are
		/// cleared so no released proxy stays reachable.
		/// </summary>
		private void TerminateParameters()
		{
			//1) Remove subscriptions for serial ports
			foreach (SerialPortProxy serialPort in serialPorts)
			{
				serialPort.ReleaseServices();
			}
			serialPorts.Clear();

			//2) Remove subscriptions for Lan ports
			foreach (LanPortProxy lanPort in lanPorts)
			{
				lanPort.ReleaseServices();
			}
			lanPorts.Clear();

			//3) Remove subscriptions for sensors
			foreach (SensorProxy sensor in sensors)
			{
				sensor.ReleaseServices();
			}
			sensors.Clear();

			//4) Remove ParameterSet subscriptions
			paramSet.StateChanged  -= new ParameterProxySet.StateChangeEventHandler(this.ParameterSetStateChanged);
			paramSet.Terminate();
		}

		private GLItem GetSelectedSerialPort()
		{
			// Null unless exactly one row is selected; with AllowMultiselect off that means null
			// only when nothing is selected.
			if(glacialListSerialPorts.SelectedItems.Count == 1)
				return (GLItem)glacialListSerialPorts.SelectedItems[0];
			else
				return null;
		}

		private GLItem GetSelectedLanPort()
		{
			if(glacialListLanPorts.SelectedItems.Count == 1)
				return (GLItem)glacialListLanPorts.SelectedItems[0];
			else
				return null;
		}
		#endregion
		#region Propagation to server
		/// <summary>
		/// Names beginning with "Lan" go to the LAN create command, all others to the serial one;
		/// null or empty names send nothing. For example "Lan Port 3" sets Execute_CreateLanPort
		/// and "Port 1" sets Execute_CreateSerialPort.
		/// </summary>
		private void CreatePort(string port)
		{
			if(port != null && port.Length > 0)
			{
				// StartsWith is case-sensitive, so a name such as "lan1" is sent as a serial port.
				if (port.StartsWith("Lan"))
				{
					execute_CreateLanPort.Set(port);
				}
				else
				{
					execute_CreateSerialPort.Set(port);
				}
			}
		}

		/// <summary>
		/// Same routing and empty-name rule as CreatePort, sending the name to the matching delete
		/// command.
		/// </summary>
		private void DeletePort(string port)
		{
			if(port != null && port.Length > 0)
				if (port.StartsWith("Lan"))
				{
					execute_DeleteLanPort.Set(port);
				}
				else
				{
					execute_DeleteSerialPort.Set(port);
				}
		}
		#endregion
		#region Updating GUI
		/// <summary>
		/// Colours each serial row by whether its resource column appears in the AvailableComPorts
		/// list, and counts resources that no row uses. Example: resources "COM1,COM2,COM3" with
		/// rows on COM1 and COM3 give freePorts 1, so Add stays enabled; rows still showing "-" are
		/// red.
		/// </summary>
		private void UpdateSerialPortStatus()
		{
			string[] resources = null;
			
			// Until the list parameter is valid, resources stays null: every row turns red and
			// freePorts stays 0, which disables Add.
			if(availableComPorts.IsValid())
				resources = availableComPorts.GetValue().Split(new Char[]{','});

			// Update list of selection connector
			// Check if each port is available - mark with colors iff not...
			foreach(GLItem item in glacialListSerialPorts.Items)
			{
				bool resourceAvailable = false;
				string resource = item.SubItems[1].Text;

				if(resources != null)
				{
					foreach(string r in resources)
					{
						// Exact string comparison, so a value split from "COM1, COM2" yields "
						// COM2", which matches no row.
						if(resource == r)
						{
							resourceAvailable = true;
							break;
						}
					}
				}

				Color baseColor;
				if(!resourceAvailable)
					baseColor = Color.IndianRed;
				else
					baseColor = Color.PaleGreen;

				// All cells of the row get the same colour so the whole row shows one state.
				for (int j=0; j<item.SubItems.Count;j++)
				{
					item.SubItems[j].BackColor = baseColor;
				}
			}

			int freePorts = 0;
			if(resources != null)
			{
				foreach(string res in resources)
				{
					bool used = false;

					foreach(GLItem item in glacialListSerialPorts.Items)
					{
						if(item.SubItems[1].Text == res)
						{
							used = true;
							break;
						}
					}

					if(!used)
						freePorts++;
				}
			}
			// Add needs at least one free resource, the same rule buttonAddSerialPort_Click uses
			// to fill its choice list; Remove only needs some row to exist, and the selection is
			// checked on click.
			buttonAddSerialPort.Enabled = (freePorts > 0 );
			buttonRemoveSerialPort.Enabled = (glacialListSerialPorts.Items.Count > 0);
		}

		/// <summary>
		/// Colours each LAN row green when its Local IP appears in AvailableIPAddresses and red
		/// otherwise, then enables Remove when any row exists.
		/// </summary>
		private void UpdateLanPortStatus()
		{
			string[] addresses = null;

			// While the IP address list is not valid, addresses stays null, so every row is marked
			// red.
			if(availableIpAddresses.IsValid())
				addresses = availableIpAddresses.GetValue().Split(new Char[]{','});

			// Column 1 holds the Local IP reported by the port proxy.
			foreach(GLItem item in glacialListLanPorts.Items)
			{
				Color baseColor;
				// Array.IndexOf compares with Equals, so the match is exact and case-sensitive; a
				// row still showing "-" stays red.
				if(addresses != null && Array.IndexOf(addresses, item.SubItems[1].Text) >= 0)
					baseColor = Color.PaleGreen;
				else
					baseColor = Color.IndianRed;

				for (int j=0; j<item.SubItems.Count;j++)
				{
					item.SubItems[j].BackColor = baseColor;
				}
			}

			buttonRemoveLanPort.Enabled = (glacialListLanPorts.Items.Count > 0);
		}

		/// <summary>
		/// Rebuilds the sensor column of both lists from the current SensorProxy objects by joining
		/// the names of all sensors whose PortNo equals the row's name. Example: sensors S1 and S2
		/// with PortNo "Port 1" give "S1,S2" on row "Port 1"; a row with no sensor shows "-".
		/// </summary>
		private void UpdateSensorAllocation()
		{
			// Update sensor allocation for serial ports
			foreach(GLItem itm in glacialListSerialPorts.Items)
			{
				bool found = false;
				string port = itm.SubItems[0].Text;

				string sofar = "";
				foreach(SensorProxy sensorProxy in sensors)
				{
					// PortNo is read live from the proxy; the sensors list holds only proxies that
					// have not been released.
					if(sensorProxy.PortNo == port)
					{
						// sofar starts empty and is never null; the check only decides whether a
						// separator comes before the next name.
						if(sofar != null && sofar.Length > 0)
							sofar += ",";
						sofar += sensorProxy.Sensor;
						found =true;
					}
				}

				if(!found)
					itm.SubItems[6].Text = "-";
				else
					itm.SubItems[6].Text = sofar;
			}

			// Update sensor allocation for lan port
			foreach(GLItem itm in glacialListLanPorts.Items)
			{
				// Same join for LAN rows, where index 6 is the Sensor column.
				bool found = false;
				string port = itm.SubItems[0].Text;

				string sofar = "";
				foreach(SensorProxy sensorProxy in sensors)
				{
					if(sensorProxy.PortNo == port)
					{
						if(sofar != null && sofar.Length > 0)
							sofar += ",";
						sofar += sensorProxy.Sensor;
						found =true;
					}
				}

				if(!found)
					itm.SubItems[6].Text = "-";
				else
					itm.SubItems[6].Text = sofar;
			}
		}
		#endregion
		#region User callbacks
		/// <summary>
		/// Receives the comma-separated serial port names. A non-empty list replaces all serial
		/// proxies and rows; an empty or null value clears them and starts the resource
		/// subscription.
		/// </summary>
		public void AvailableSerialPortsChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
		{
			if(InvokeRequired) // If in wrong thread... Do through main-thread instead!!
			{
				// The same handler is queued with the same arguments, so the body runs later on
				// the UI thread; the return stops this call from running it a second time off that
				// thread.
				BeginInvoke(new ParameterProxy.ValueChangeEventHandler(this.AvailableSerialPortsChanged),new Object[]{sender,args});
				return;
			}

			// A deleted parameter leaves the rows and proxies as they are.
			if(args.changeType == ParameterProxy.ChangeType.ParameterDeleted)
				return;

			string[] ports = null;
			if(args.parameterValue != null && args.parameterValue.ToString().Length > 0)
			{
				// An empty value is no port at all, so it takes the else branch like a null value.
				ports = args.parameterValue.ToString().Split(new Char[]{','});
			}

			// readjust listview subscriptions and items to the existing data
			if(ports != null && ports.Length > 0)
			{
				// Release old SerialPortProxies
				foreach (SerialPortProxy serialPort in serialPorts)
				{
					// Rows are recreated, not matched by name, so even unchanged ports lose their
					// shown values until their new proxy reports.
					serialPort.ReleaseServices();
				}
				serialPorts.Clear();

				// Clear old GLItems
				glacialListSerialPorts.Items.Clear();

				// Adjust to new environment
				foreach(string port in ports)
				{
					// Add GLItem
					GLItem itm = glacialListSerialPorts.Items.Add(port);
					// Columns 1 to 6 start as "-"; the new proxy's first ParameterChanged fills
					// columns 1 to 5 and UpdateSensorAllocation fills column 6.
					itm.SubItems[1].Text = "-";
					itm.SubItems[2].Text = "-";
					itm.SubItems[3].Text = "-";
					itm.SubItems[4].Text = "-";
					itm.SubItems[5].Text = "-";
					itm.SubItems[6].Text = "-";

					// Add SerialProxy objects
					SerialPortProxy proxy = new SerialPortProxy(ParameterServer,port,serverApplicationPrefix);
					// The handler is attached before the proxy is stored; changes that come
					// through BeginInvoke run after this handler returns, when the proxy is
					// already in serialPorts.
					proxy.ParameterChanged += new SerialPortProxy.ParameterChangeEventHandler(SerialPortProxyChanged);
					serialPorts.Add(proxy);
				}

				// Update button statuses
				UpdateSerialPortStatus();
				// The sensor proxies do not fire again, so the new rows get their sensors here.
				UpdateSensorAllocation();
			}
			else
			{
				// Release old SerialPortProxies
				foreach (SerialPortProxy serialPort in serialPorts)
				{
					// With no serial ports, no SerialPortProxy will ever report, so the resource
					// lists are subscribed here instead of in SerialPortProxyChanged; without them
					// Add would never find a free COM port.
					serialPort.ReleaseServices();
				}
				serialPorts.Clear();

				// Clear old GLItems
				glacialListSerialPorts.Items.Clear();

				// Subscribe on com-port names
				if(! subcribedOnResourceParameters)
				{
					// The same block appears in SerialPortProxyChanged; whichever path runs first
					// subscribes, and the flag stops the other.
					subcribedOnResourceParameters = true;
					paramSet.Add(availableComPorts.Initialize("SensorIOControl/HWPortManager/AvailableComPorts"));
					paramSet.Add(availableIpAddresses.Initialize("SensorIOControl/HWPortManager/AvailableIPAddresses"));

					// Acquire data from server

					availableComPorts.DataSource	= serverApplicationPrefix;       
					availableIpAddresses.DataSource	= serverApplicationPrefix;      

					availableComPorts.Subscribe();
					availableIpAddresses.Subscribe();
				}
			}
		}

		/// <summary>
		/// LAN version of AvailableSerialPortsChanged with the same rebuild-or-clear logic, but it
		/// does not touch the resource subscription or recolour rows; colours and the Remove button
		/// follow from LanPortProxyChanged.
		/// </summary>
		public void AvailableLanPortsChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
		{
			if(InvokeRequired) // If in wrong thread... Do through main-thread instead!!
			{
				BeginInvoke(new ParameterProxy.ValueChangeEventHandler(this.AvailableLanPortsChanged),new Object[]{sender,args});
				return;
			}

			if(args.changeType == ParameterProxy.ChangeType.ParameterDeleted)
				return;

			string[] ports = null;
			if(args.parameterValue != null && args.parameterValue.ToString().Length > 0)
			{
				ports = args.parameterValue.ToString().Split(new Char[]{','});
			}

			// readjust listview subscriptions and items to the existing data
			if(ports != null && ports.Length > 0)
			{
				// Release old LanPortProxies
				foreach (LanPortProxy lanPort in lanPorts)
				{
					lanPort.ReleaseServices();
				}
				lanPorts.Clear();

				// Clear old GLItems
				glacialListLanPorts.Items.Clear();

				// Adjust to new environment
				foreach(string port in ports)
				{
					// Add GLItem
					GLItem itm = glacialListLanPorts.Items.Add(port);
					itm.SubItems[1].Text = "-";
					itm.SubItems[2].Text = "-";
					itm.SubItems[3].Text = "-";
					itm.SubItems[4].Text = "-";
					itm.SubItems[5].Text = "-";
					itm.SubItems[6].Text = "-";

					// Add LanPortProxy objects
					LanPortProxy proxy = new LanPortProxy(ParameterServer,port,serverApplicationPrefix);
					proxy.ParameterChanged += new LanPortProxy.ParameterChangeEventHandler(LanPortProxyChanged);
					lanPorts.Add(proxy);
				}
				// Refills column 6 of the new rows from the sensor proxies already held.
				UpdateSensorAllocation();
			}
			else
			{
				// Release old LanPortProxies
				foreach (LanPortProxy lanPort in lanPorts)
				{
					lanPort.ReleaseServices();
				}
				lanPorts.Clear();

				// Clear old GLItems
				glacialListLanPorts.Items.Clear();
			}
		}

		/// <summary>
		/// Replaces every SensorProxy when the list is non-empty and releases them all when it is
		/// empty. The sensor column is not recomputed here; it follows when each new proxy raises
		/// ParameterChanged.
		/// </summary>
		public void AvailableSensorsChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
		{
			if(InvokeRequired) // If in wrong thread... Do through main-thread instead!!
			{
				BeginInvoke(new ParameterProxy.ValueChangeEventHandler(this.AvailableSensorsChanged),new Object[]{sender,args});
				return;
			}

			if(args.changeType == ParameterProxy.ChangeType.ParameterDeleted)
				return;

			string[] sensorNames = null;
			if(args.parameterValue != null && args.parameterValue.ToString().Length > 0)
			{
				sensorNames = args.parameterValue.ToString().Split(new Char[]{','});
			}

			// readjust listview subscriptions and items to the existing data
			if(sensorNames != null && sensorNames.Length > 0)
			{
				// Release old SensorProxies
				foreach (SensorProxy sproxy in sensors)
				{
					sproxy.ReleaseServices();
				}
				sensors.Clear();

				// Adjust to new environment
				foreach(string sensorName in sensorNames)
				{
					// Add SensorProxy objects
					SensorProxy proxy = new SensorProxy(ParameterServer,sensorName,serverApplicationPrefix);
					proxy.ParameterChanged += new SensorProxy.ParameterChangeEventHandler(SensorProxyChanged);
					sensors.Add(proxy);
				}
			}
			else
			{
				// Release old SensorProxies
				foreach (SensorProxy proxy in sensors)
				{
					proxy.ReleaseServices();
				}
				sensors.Clear();
			}
		}

		/// <summary>
		/// Copies the proxy's five values into the row whose name equals proxy.LanPort, then
		/// recolours every LAN row.
		/// </summary>
		public void LanPortProxyChanged(object sender, EventArgs args)
		{
			if(InvokeRequired) // If in wrong thread... Do through main-thread instead!!
			{
				BeginInvoke(new LanPortProxy.ParameterChangeEventHandler(this.LanPortProxyChanged),new Object[]{sender,args});
				return;
			}

			LanPortProxy proxy = (LanPortProxy) sender;
			// A change queued before the proxy was released finds its values gone.
			if(!lanPorts.Contains(proxy))
				return;

			foreach(GLItem itm in glacialListLanPorts.Items)
			{
				string port = itm.SubItems[0].Text;
				// The name match is exact; if no row matches, nothing is written, but the colours
				// are still refreshed.
				if(proxy.LanPort == port)
				{
					// Found it and update
					itm.SubItems[1].Text = proxy.LocalIP;
					itm.SubItems[2].Text = proxy.LocalPort;
					itm.SubItems[3].Text = proxy.RemoteIP;
					itm.SubItems[4].Text = proxy.RemotePort;
					itm.SubItems[5].Text = proxy.Protocol;
					break;
				}
			}
			UpdateLanPortStatus();
		}

		/// <summary>
		/// Serial version: fills columns 1 to 5, recolours rows against the COM list and, on the
		/// first change, starts the resource subscription.
		/// </summary>
		public void SerialPortProxyChanged(object sender, EventArgs args)
		{
			if(InvokeRequired) // If in wrong thread... Do through main-thread instead!!
			{
				BeginInvoke(new SerialPortProxy.ParameterChangeEventHandler(this.SerialPortProxyChanged),new Object[]{sender,args});
				return;
			}

			SerialPortProxy proxy = (SerialPortProxy) sender;
			// A change queued before the proxy was released finds its values gone.
			if(!serialPorts.Contains(proxy))
				return;

			foreach(GLItem itm in glacialListSerialPorts.Items)
			{
				string port = itm.SubItems[0].Text;
				if(proxy.SerialPort == port)
				{
					// Found it and update
					itm.SubItems[1].Text = proxy.ComPort;
					itm.SubItems[2].Text = proxy.Baudrate;
					itm.SubItems[3].Text = proxy.Databit;
					itm.SubItems[4].Text = proxy.Parity;
					itm.SubItems[5].Text = proxy.Protocol;
					break;
				}
			}
			UpdateSerialPortStatus();

			// A serial proxy reporting is the second trigger for subscribing the resource lists,
			// next to an empty serial list in AvailableSerialPortsChanged.
			if(! subcribedOnResourceParameters)
			{
				subcribedOnResourceParameters = true;
				paramSet.Add(availableComPorts.Initialize("SensorIOControl/HWPortManager/AvailableComPorts"));
				paramSet.Add(availableIpAddresses.Initialize("SensorIOControl/HWPortManager/AvailableIPAddresses"));

				// Acquire data from server
				availableComPorts.DataSource	= serverApplicationPrefix;       
				availableIpAddresses.DataSource	= serverApplicationPrefix;      

				availableComPorts.Subscribe();
				availableIpAddresses.Subscribe();
			}
		}

		/// <summary>
		/// A change to any one sensor recomputes the sensor column of both lists, not just the row
		/// that sensor belongs to.
		/// </summary>
		public void SensorProxyChanged(object sender, EventArgs args)
		{
			if(InvokeRequired) // If in wrong thread... Do through main-thread instead!!
			{
				BeginInvoke(new SensorProxy.ParameterChangeEventHandler(this.SensorProxyChanged),new Object[]{sender,args});
				return;
			}

			UpdateSensorAllocation();
		}

		/// <summary>
		/// Each new COM list recolours the serial rows and recounts free resources for the Add
		/// button.
		/// </summary>
		public void AvailableComPortsChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
		{
			if(InvokeRequired) // If in wrong thread... Do through main-thread instead!!
			{
				BeginInvoke(new ParameterProxy.ValueChangeEventHandler(this.AvailableComPortsChanged),new Object[]{sender,args});
				return;
			}

			if(args.changeType == ParameterProxy.ChangeType.ParameterDeleted)
				return;

			UpdateSerialPortStatus();
		}

		/// <summary>
		/// Each new IP list recolours the LAN rows against the Local IP column.
		/// </summary>
		public void AvailableIpAddressesChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
		{
			if(InvokeRequired) // If in wrong thread... Do through main-thread instead!!
			{
				BeginInvoke(new ParameterProxy.ValueChangeEventHandler(this.AvailableIpAddressesChanged),new Object[]{sender,args});
				return;
			}

			if(args.changeType == ParameterProxy.ChangeType.ParameterDeleted)
				return;

			UpdateLanPortStatus();
		}
		#endregion

		/// <summary>
		/// Apply is hidden by Initialize, but its Enabled state still tracks unsaved changes in
		/// paramSet.
		/// </summary>
		private void ParameterSetStateChanged(object sender, EventArgs e)
		{
			ButtonApply.Enabled= paramSet.HasChanges();
		}

		#region Button action
		/// <summary>
		/// Free COM resources are those in AvailableComPorts that no serial row lists in column 1,
		/// the same rule UpdateSerialPortStatus uses. With no valid list or no free resource, the
		/// click does nothing.
		/// </summary>
		private void buttonAddSerialPort_Click(object sender, System.EventArgs e)
		{
			// a) find out which comports are available
			// b) check in the porttable which are free
			// c) present it for the user - in a listpanel
			string[] resources = null;
			
			if(availableComPorts.IsValid())
				resources = availableComPorts.GetValue().Split(new Char[]{','});

			ArrayList freeResourcesArray = new ArrayList();
			if(resources != null && resources.Length > 0)
			{
				//1) find out which resources are free
				foreach(string res in resources)
				{
					bool used = false;

					foreach(GLItem item in glacialListSerialPorts.Items)
					{
						if(item.SubItems[1].Text == res)
						{
							used = true;
							break;
						}
					}

					if(!used)
						freeResourcesArray.Add(res);
				}

				// 2) Let the user choose the free interface...
				if(freeResourcesArray.Count > 0)
				{
					AddSerialPortForm addPortForm = new AddSerialPortForm(freeResourcesArray);
					// Only OK sends a create command; this form adds no row itself, because rows
					// come only from AvailableSerialPortsChanged.
					if(DialogResult.OK==addPortForm.ShowDialog(this))
					{
						// yes some interface was returned as description
						CreatePort(addPortForm.selectedPort);
					}
					// Disposed explicitly because a form shown with ShowDialog is hidden, not
					// disposed, when it closes.
					addPortForm.Dispose();
				}
			}
		}

		/// <summary>
		/// Releases the selected port's proxy, then sends the delete command; the row stays until
		/// AvailableSerialPortsChanged rebuilds the list.
		/// </summary>
		private void buttonRemoveSerialPort_Click(object sender, System.EventArgs e)
		{
			GLItem itm = GetSelectedSerialPort();
			if(itm != null)
			{
				string port = itm.SubItems[0].Text;
				if(port != null && port.Length > 0)
				{
					//1) Remove subscription...
					foreach(SerialPortProxy proxy in serialPorts)
					{
						if(proxy.SerialPort == port)
						{
							proxy.ReleaseServices();
							// Removing from serialPorts inside foreach works only because break
							// follows at once; continuing the loop would make the ArrayList
							// enumerator throw.
							serialPorts.Remove(proxy);
							break;
						}
					}

					// Delete port
					DeletePort(port);
				}
			}
		}

		/// <summary>
		/// Opens the modal setup dialog for the selected port name with the data source and
		/// Integrator; with no selection nothing happens.
		/// </summary>
		private void buttonSetupSerialPort_Click(object sender, System.EventArgs e)
		{
			GLItem itm = GetSelectedSerialPort();
			if(itm != null)
			{
				string port = itm.SubItems[0].Text;
				if(port != null && port.Length > 0)
				{
					SerialPortSetupForm setupForm = new SerialPortSetupForm(port,serverApplicationPrefix,Integrator);
					setupForm.ShowDialog();
					setupForm.Dispose();
				}
			}
		}

		/// <summary>
		/// A new LAN name is "Lan Port " plus one more than the highest trailing number among the
		/// existing names. Example: "Lan Port 1,Lan Port 4" gives "Lan Port 5"; no valid list, or
		/// no parseable number, gives "Lan Port 1".
		/// </summary>
		private void buttonAddLanPort_Click(object sender, System.EventArgs e)
		{
			int maxLanPort = 0;
			string[] resources = null;
			
			if(availableLanPorts.IsValid())
				resources = availableLanPorts.GetValue().Split(new Char[]{','});

			if(resources != null && resources.Length > 0)
			{
				//1) find out which resources are free
				foreach(string res in resources)
				{
					try
					{
						// Find largest number = set highest for this + 1 ...
						string num = res.Remove(0,res.LastIndexOf(' '));
						num.Trim();
						// Remove keeps the text from the last space on, so "Lan Port 4" yields "
						// 4", and int.Parse accepts the leading space. A name without a space or
						// with a non-numeric tail throws and is skipped by the catch.
						int count = int.Parse(num);
						if(count > maxLanPort)
							maxLanPort = count;
					}
					catch (Exception)
					{
					}
				}
			}

			// maxLanPort is still 0 when nothing parsed, so numbering starts at 1; numbers freed
			// by deleted ports below the maximum are not reused.
			maxLanPort++;
			// 2) Create new Lan-port
			CreatePort("Lan Port " + maxLanPort.ToString());
		}

		/// <summary>
		/// LAN counterpart of buttonRemoveSerialPort_Click, with the same break right after Remove
		/// to keep the enumeration valid.
		/// </summary>
		private void buttonRemoveLanPort_Click(object sender, System.EventArgs e)
		{
			GLItem itm = GetSelectedLanPort();
			if(itm != null)
			{
				string port = itm.SubItems[0].Text;
				if(port != null && port.Length > 0)
				{
					//1) Remove subscription...
					foreach(LanPortProxy proxy in lanPorts)
					{
						if(proxy.LanPort == port)
						{
							proxy.ReleaseServices();
							lanPorts.Remove(proxy);
							break;
						}
					}

					// Delete port
					DeletePort(port);
				}
			}
		}

		/// <summary>
		/// Modal LAN setup dialog for the selected port, disposed after it closes; with no
		/// selection nothing happens.
		/// </summary>
		private void buttonSetupLanPort_Click(object sender, System.EventArgs e)
		{
			GLItem itm = GetSelectedLanPort();
			if(itm != null)
			{
				string port = itm.SubItems[0].Text;
				if(port != null && port.Length > 0)
				{
					LanPortSetupForm setupForm = new LanPortSetupForm(port,serverApplicationPrefix,Integrator,true,true,null);
					setupForm.ShowDialog();
					setupForm.Dispose();
				}
			}
		}
		#endregion
		#region Internal class serialPortProxy
		/// <summary>
		/// Wraps one serial port's PortNo, Baudrate, Databit, Parity and Protocol parameters under
		/// SensorIOControl/HWPortManager/&lt;name&gt;/ and reports any change as ParameterChanged.
		/// Its value getters must not be called after ReleaseServices, which nulls the parameter
		/// fields.
		/// </summary>
		private class SerialPortProxy
		{
			public delegate void ParameterChangeEventHandler(object sender, EventArgs args);
			public event ParameterChangeEventHandler ParameterChanged;

			private ParameterProxySet paramSet;
			private StringParameterProxy portNo			= new StringParameterProxy();
			private StringParameterProxy baudRate		= new StringParameterProxy();
			private StringParameterProxy dataBits		= new StringParameterProxy();
			private StringParameterProxy parity			= new StringParameterProxy();
			private StringParameterProxy protocol		= new StringParameterProxy();
			/// <summary>
			/// Port name as given at construction; the form matches it against list column 0.
			/// </summary>
			private string serialPort;

            /// <summary>
            /// The name is put unchanged into each parameter path; subscription starts at the end,
            /// after the internal change handler is attached.
            /// </summary>
            internal SerialPortProxy(object srv, string sPort, string dataSource)
			{
				paramSet = new ParameterProxySet(srv);
				serialPort = sPort;

				// Add each parameter
				paramSet.Add(portNo.Initialize("SensorIOControl/HWPortManager/" + serialPort + "/PortNo"));
				paramSet.Add(baudRate.Initialize("SensorIOControl/HWPortManager/" + serialPort + "/Baudrate"));
				paramSet.Add(dataBits.Initialize("SensorIOControl/HWPortManager/" + serialPort + "/Databit")); 
				paramSet.Add(parity.Initialize("SensorIOControl/HWPortManager/" + serialPort + "/Parity")); 
				paramSet.Add(protocol.Initialize("SensorIOControl/HWPortManager/" + serialPort + "/Protocol")); 
				paramSet.ParameterChanged += new ParameterProxySet.ParameterChangeEventHandler(SerialPortProxyChanged);

	            // Start to subscribe
                paramSet.Subscribe(dataSource);
			}

			/// <summary>
			/// Unhooks the handler, terminates the set and drops every parameter reference; the
			/// form removes the proxy from its list whenever it calls this.
			/// </summary>
			internal void ReleaseServices()
			{
				paramSet.ParameterChanged -= new ParameterProxySet.ParameterChangeEventHandler(SerialPortProxyChanged);
				paramSet.Terminate();
				paramSet = null;
				portNo = null;
				baudRate = null;
				dataBits = null;
				parity = null;
				protocol = null;
			}
		
			internal string SerialPort
			{
				get {return serialPort;}
			}

			internal string ComPort
			{
				// Current server value of the PortNo parameter, shown in the Resource column and
				// compared with the AvailableComPorts list.
				get {return portNo.GetValue();}
			}

			internal string Baudrate
			{
				get {return baudRate.GetValue();}
			}

			internal string Databit
			{
				get {return dataBits.GetValue();}
			}

			internal string Parity
			{
				get {return parity.GetValue();}
			}

			internal string Protocol
			{
				get {return protocol.GetValue();}
			}

			/// <summary>
			/// Forwards a change only while paramSet.IsValid() is true. ParameterChanged is raised
			/// without a null check, so a subscriber has to be attached; the form attaches one
			/// right after construction.
			/// </summary>
			private void SerialPortProxyChanged(object sender,ParameterProxySet.ParameterChangeEventArgs args)
			{
				if(paramSet.IsValid())
				{
					ParameterChanged(this, new EventArgs());
				}
			}
		}
		#endregion
		#region Internal class LanPortProxy
		/// <summary>
		/// Same pattern as SerialPortProxy for a LAN port's LOCAL IP ADDRESS, LOCAL PORT, REMOTE IP
		/// ADDRESS, REMOTE PORT and Protocol parameters; the path segments contain spaces and are
		/// used exactly as written.
		/// </summary>
		private class LanPortProxy
		{
			public delegate void ParameterChangeEventHandler(object sender, EventArgs args);
			public event ParameterChangeEventHandler ParameterChanged;

			private ParameterProxySet paramSet;
			private StringParameterProxy localIP			= new StringParameterProxy();
			private StringParameterProxy localPort			= new StringParameterProxy();
			private StringParameterProxy remotePort			= new StringParameterProxy();
			private StringParameterProxy remoteIP			= new StringParameterProxy();
			private StringParameterProxy protocol			= new StringParameterProxy();
			private string lanPort;

            internal LanPortProxy(object srv, string lPort, string dataSource)
			{
				paramSet = new ParameterProxySet(srv);
				lanPort = lPort;

				// Add each parameter
				paramSet.Add(localIP.Initialize		("SensorIOControl/HWPortManager/" + lanPort + "/LOCAL IP ADDRESS"));
				paramSet.Add(localPort.Initialize	("SensorIOControl/HWPortManager/" + lanPort + "/LOCAL PORT"));
				paramSet.Add(remoteIP.Initialize	("SensorIOControl/HWPortManager/" + lanPort + "/REMOTE IP ADDRESS")); 
				paramSet.Add(remotePort.Initialize	("SensorIOControl/HWPortManager/" + lanPort + "/REMOTE PORT")); 
				paramSet.Add(protocol.Initialize	("SensorIOControl/HWPortManager/" + lanPort + "/Protocol")); 
				paramSet.ParameterChanged += new ParameterProxySet.ParameterChangeEventHandler(LanPortProxyChanged);
	            // Start to subscribe
                paramSet.Subscribe(dataSource);
			}

			/// <summary>
			/// Same teardown as SerialPortProxy.ReleaseServices; the getters must not be used
			/// afterwards.
			/// </summary>
			internal void ReleaseServices()
			{
				paramSet.ParameterChanged -= new ParameterProxySet.ParameterChangeEventHandler(LanPortProxyChanged);
				paramSet.Terminate();
				paramSet = null;
				localIP = null;
				localPort = null;
				remoteIP = null;
				remotePort = null;
				protocol = null;
			}
		
			internal string LanPort
			{
				get {return lanPort;}
			}

			internal string LocalIP
			{
				get {return localIP.GetValue();}
			}

			internal string LocalPort
			{
				get {return localPort.GetValue();}
			}

			internal string RemoteIP
			{
				get {return remoteIP.GetValue();}
			}

			internal string RemotePort
			{
				get {return remotePort.GetValue();}
			}

			internal string Protocol
			{
				get {return protocol.GetValue();}
			}

			private void LanPortProxyChanged(object sender,ParameterProxySet.ParameterChangeEventArgs args)
			{
				if(paramSet.IsValid())
				{
					ParameterChanged(this, new EventArgs());
				}
			}
		}
		#endregion
		#region Internal class SensorProxy
		/// <summary>
		/// Tracks which port a single sensor is attached to, through
		/// SensorIOControl/Sensors/&lt;name&gt;/PortNo. The form compares that value with port
		/// names, not with COM resources.
		/// </summary>
		private class SensorProxy
		{
			public delegate void ParameterChangeEventHandler(object sender, EventArgs args);
			public event ParameterChangeEventHandler ParameterChanged;

			private ParameterProxySet paramSet;
			private StringParameterProxy portNo			= new StringParameterProxy();
			private string sensor;

            internal SensorProxy(object srv, string s, string dataSource)
			{
				paramSet = new ParameterProxySet(srv);
				sensor = s;

				// Add each parameter
				paramSet.Add(portNo.Initialize("SensorIOControl/Sensors/" + sensor + "/PortNo"));
				paramSet.ParameterChanged += new ParameterProxySet.ParameterChangeEventHandler(SensorProxyChanged);

	            // Start subscription
                paramSet.Subscribe(dataSource);
			}

			internal void ReleaseServices()
			{
				paramSet.ParameterChanged -= new ParameterProxySet.ParameterChangeEventHandler(SensorProxyChanged);
				paramSet.Terminate();
				paramSet = null;
				portNo = null;
			}
		
			internal string Sensor
			{
				get {return sensor;}
			}

			internal string PortNo
			{
				// Read by UpdateSensorAllocation and compared with column 0 of both lists.
				get {return portNo.GetValue();}
			}

			private void SensorProxyChanged(object sender,ParameterProxySet.ParameterChangeEventArgs args)
			{
				if(paramSet.IsValid())
				{
					ParameterChanged(this, new EventArgs());
				}
			}
		}
		#endregion
		#region Various
		/// <summary>
		/// Subscribes the two resource lists and then blocks the calling thread for about 4.5
		/// seconds: counter runs from 9 down to 1, which gives nine sleeps of 500 ms.
		/// </summary>
		private void RequestHardwareResourceThread()
		{
			availableComPorts.Subscribe();
			availableIpAddresses.Subscribe();
			int counter = 10;
			while( (--counter) > 0)
				Thread.Sleep(500);
		}
		#endregion
		#region HelpQuestion
		/// <summary>
		/// The help page name comes from the button's Tag, set in InitializeComponent; without a
		/// HelpManager the click does nothing.
		/// </summary>
		private void buttonHelp_Click(object sender, System.EventArgs e)
		{
			if(HelpManager != null)
				HelpManager.ShowHelp(this, ((Button)sender).Tag.ToString());
		}
		#endregion

		/// <summary>
		/// Opens a non-modal monitor for the selected port and passes every serial port name held
		/// in serialPorts as a comma-joined list, for example "Port 1,Port 2". The monitor form is
		/// shown but not waited for or disposed here.
		/// </summary>
		private void buttonMonitorSerialPort_Click(object sender, System.EventArgs e)
		{
			GLItem itm = GetSelectedSerialPort();
			if(itm != null)
			{
				string port = itm.SubItems[0].Text;
				if(port != null && port.Length > 0)
				{
					string buildString = "";
					foreach(SerialPortProxy proxy in serialPorts)
					{
						if(buildString.Length > 0)
							buildString +=',';
						buildString += proxy.SerialPort;
					}

					SerialPortMonitorForm serialPortMonitorForm = new SerialPortMonitorForm(port,buildString,serverApplicationPrefix,Integrator);
					serialPortMonitorForm.Show();
				}
			}
		}

		/// <summary>
		/// Same as the serial monitor button but with the LAN port names; it opens the same
		/// SerialPortMonitorForm type.
		/// </summary>
		private void buttonMonitorLanPort_Click(object sender, System.EventArgs e)
		{
			GLItem itm = GetSelectedLanPort();
			if(itm != null)
			{
				string port = itm.SubItems[0].Text;
				if(port != null && port.Length > 0)
				{
					string buildString = "";
					foreach(LanPortProxy proxy in lanPorts)
					{
						if(buildString.Length > 0)
							buildString +=',';
						buildString += proxy.LanPort;
					}

					SerialPortMonitorForm serialPortMonitorForm = new SerialPortMonitorForm(port,buildString,serverApplicationPrefix,Integrator);
					serialPortMonitorForm.Show();
				}
			}
		}
	}
}
