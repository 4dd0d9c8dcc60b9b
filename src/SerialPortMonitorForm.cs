/*
 * Shows the live parameters of one port entry in a list box and lets the user switch to another
 * entry of a comma-separated list. The constructor finds the parameter server through the
 * integrator and fills the combo box. Selecting an entry fires comboBoxPort_SelectedIndexChanged,
 * which ends the previous entry's subscription and builds a new ParameterProxySet for the chosen
 * entry. Each ParameterChanged from that set rewrites every list line by position, so paramSet and
 * parameterNames must be built together and kept in the same order. Closing the window ends the
 * subscription.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;

using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
#endregion

namespace Lornevia.SensorIoManagement.PortSetup
{
    /// <summary>
    /// Modeless window that follows the parameters of one serial or LAN port entry on the server.
    /// Another entry of the list it was given can be chosen in its combo box.
    /// </summary>
    public class SerialPortMonitorForm : System.Windows.Forms.Form
    {
        #region Windows Controls

        private System.Windows.Forms.Label labelPort;
        private System.Windows.Forms.ComboBox comboBoxPort;
        private System.Windows.Forms.ListBox listBoxValues;
        private System.Windows.Forms.Button buttonClose;
        private System.ComponentModel.Container components = null;
        #endregion Windows Controls
        #region Private members
        /// <summary>
        /// Both lists hold five names in display order; the chosen array also fixes the order of
        /// the proxies and list lines.
        /// </summary>
        private static readonly string[] SerialPortParameters = { "PortNo", "Baudrate", "Databit", "Parity", "Protocol" };
        private static readonly string[] LanPortParameters = { "LOCAL IP ADDRESS", "LOCAL PORT", "REMOTE IP ADDRESS", "REMOTE PORT", "Protocol" };

        // Parameter set of the monitored entry
        private ParameterProxySet paramSet = null;
        /// <summary>
        /// The names array of the entry currently monitored; index i names the i-th proxy in
        /// paramSet and the i-th list line.
        /// </summary>
        private string[] parameterNames;

        private IParameterServer parameterServer;
        private string serverApplication;
        #endregion Private members

        #region Constructor/Destructor

        /// <summary>
        /// ports is the comma-separated list of entry names offered in the combo box; port is the
        /// one monitored first. serverApplication is the data source that is subscribed.
        /// </summary>
        public SerialPortMonitorForm(string port, string ports, string serverApplication, object integrator)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // The entry name is prefixed to the title from the resources, e.g. "Serial 1 "
            // followed by that title.
            this.Text = port + " " + this.Text;
            ServiceLocator loc = new ServiceLocator(integrator);
            parameterServer = loc.LocateService(typeof(IParameterServer)) as IParameterServer;
            this.serverApplication = serverApplication;

            // Split keeps spaces, so "Serial 1, Lan Port 1" gives a second item " Lan Port 1" that
            // no longer starts with "Lan" and no longer equals a port passed without the space.
            comboBoxPort.Items.AddRange(ports.Split(','));
            // Selecting the entry starts its subscription.
            comboBoxPort.SelectedItem = port;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion Constructor/Destructor

        #region Designer generated methods

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SerialPortMonitorForm));
            this.labelPort = new System.Windows.Forms.Label();
            this.comboBoxPort = new System.Windows.Forms.ComboBox();
            this.listBoxValues = new System.Windows.Forms.ListBox();
            this.buttonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelPort
            // 
            resources.ApplyResources(this.labelPort, "labelPort");
            this.labelPort.Name = "labelPort";
            // 
            // comboBoxPort
            // 
            this.comboBoxPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxPort, "comboBoxPort");
            this.comboBoxPort.Name = "comboBoxPort";
            this.comboBoxPort.SelectedIndexChanged += new System.EventHandler(this.comboBoxPort_SelectedIndexChanged);
            // 
            // listBoxValues
            // 
            resources.ApplyResources(this.listBoxValues, "listBoxValues");
            this.listBoxValues.Name = "listBoxValues";
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // SerialPortMonitorForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.listBoxValues);
            this.Controls.Add(this.comboBoxPort);
            this.Controls.Add(this.labelPort);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SerialPortMonitorForm";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.SerialPortMonitorForm_Closing);
            this.ResumeLayout(false);

        }
        #endregion Designer generated methods

        #region Parameter binder methods
        /// <summary>
        /// Subscribes the parameters of SensorIOControl/HWPortManager/&lt;port&gt;/. A name starting
        /// with "Lan" is a LAN entry, as in SerialPortManagementForm.CreatePort.
        /// </summary>
        private void InitializeParameters(string port)
        {
            paramSet = new ParameterProxySet(parameterServer);
            // The test is case-sensitive: "Lan Port 1" gets the LAN names, "Serial 1" or "lan 1"
            // the serial ones.
            parameterNames = port.StartsWith("Lan") ? LanPortParameters : SerialPortParameters;

            // For "Serial 1" and "Baudrate" this gives the path
            // SensorIOControl/HWPortManager/Serial 1/Baudrate.
            string pathPrefix = "SensorIOControl/HWPortManager/" + port + "/";
            listBoxValues.Items.Clear();
            foreach (string name in parameterNames)
            {
                paramSet.Add(new StringParameterProxy().Initialize(pathPrefix + name));
                // One placeholder line per proxy, so ParameterChanged can overwrite Items[i]
                // without ever indexing past the end.
                listBoxValues.Items.Add(name + ": ");
            }

            // The handler is attached before Subscribe so that the first values read are shown.
            paramSet.ParameterChanged += new ParameterProxySet.ParameterChangeEventHandler(ParameterChanged);
            paramSet.Subscribe(serverApplication);
        }

        private void TerminateParameters()
        {
            if (paramSet != null)
            {
                // A new delegate for the same method and target is equal to the one added, so this
                // removes the earlier subscription.
                paramSet.ParameterChanged -= new ParameterProxySet.ParameterChangeEventHandler(ParameterChanged);
                paramSet.Terminate();
                // Clearing the field makes a second call a no-op; both the Closing handler and a
                // change of entry call this method.
                paramSet = null;
            }
        }

        /// <summary>
        /// Shows "name: value" for each parameter; a value the server does not hold shows empty.
        /// </summary>
        private void ParameterChanged(object sender, ParameterProxySet.ParameterChangeEventArgs args)
        {
            int i = 0;
            // Relies on Parameters enumerating the proxies in the order they were added, matching
            // parameterNames.
            foreach (StringParameterProxy param in paramSet.Parameters)
            {
                listBoxValues.Items[i] = parameterNames[i] + ": " + param.GetValue();
                i++;
            }
        }
        #endregion

        #region Dialog handling
        private void comboBoxPort_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Terminating first stops the old entry's deliveries, which would otherwise write old
            // values into lines now labelled with the new entry's names.
            TerminateParameters();
            InitializeParameters(comboBoxPort.SelectedItem.ToString());
        }

        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Every way of closing ends the subscription.
        /// </summary>
        private void SerialPortMonitorForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            TerminateParameters();
        }
        #endregion
    }
}
