/*
 * Edits the baud rate, data bits and parity of one serial port and shows its PortNo, all read from
 * parameters under a path built from the port name. The constructor finds the parameter server and
 * help manager through the integrator. It then binds three combo boxes to a parameter set and
 * polls that set's values. Apply and OK commit pending edits with AcceptChanges, while Cancel
 * closes without committing. Every close goes through the Closing handler, which terminates the
 * set.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Collections.Generic;

using System.Windows.Forms;
using System.IO.Ports;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;

using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Parameter;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility.Logging;
#endregion

namespace Lornevia.SensorIoManagement.PortSetup
{
    #region Type/Object definitions

    public class SerialPortSetupForm : System.Windows.Forms.Form
    {
        #region Windows Controls

        private System.Windows.Forms.Button buttonApply;
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.Button OK;
        private System.Windows.Forms.ComboBox comboBoxBaudRate;
        private System.Windows.Forms.Label labelBaudRate;
        private System.Windows.Forms.ComboBox comboBoxDataBits;
        private System.Windows.Forms.Label labelDataBits;
        private System.Windows.Forms.ComboBox comboBoxParity;
        private System.Windows.Forms.Label labelParity;
        private System.Windows.Forms.Button buttonHelp;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelComPort;
        private System.ComponentModel.Container components = null;
        #endregion Windows Controls
        #region Private members
        private GUIStringParameter baudrate = new GUIStringParameter();
        private GUIStringParameter databit = new GUIStringParameter();
        private GUIStringParameter parity = new GUIStringParameter();
        private StringParameterProxy comPort = new StringParameterProxy();


        // Parameter set
        private ParameterProxySet paramSet = null;

        // Helpmanager
        private IHelpMgr helpManager = null;

        private const string BaudrateString = "Baudrate";
        private const string DatabitString = "Databit";
        private const string ParityString = "Parity";
        private const string PortNoString = "PortNo";
        #endregion Private members

        #region Constructor/Destructor

        /// <summary>
        /// InitializeComponent has to run first: the title prefix reads the caption the resources
        /// set, and InitializeParameters attaches to the combo boxes it creates. With port
        /// "Serial1", the baud rate path is SensorIOControl/HWPortManager/Serial1/Baudrate.
        /// </summary>
        public SerialPortSetupForm(string port, string serverApplication, object integrator)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this.Text = port + " " + this.Text;
            ServiceLocator loc = new ServiceLocator(integrator);
            // A service that is not found comes back as null because of the as cast, and
            // helpManager is checked for null before use.
            IParameterServer ps = loc.LocateService(typeof(IParameterServer)) as IParameterServer;
            helpManager = loc.LocateService(typeof(IHelpMgr)) as IHelpMgr;
            InitializeParameters(port, serverApplication, ps);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SerialPortSetupForm));
            this.buttonApply = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.OK = new System.Windows.Forms.Button();
            this.comboBoxBaudRate = new System.Windows.Forms.ComboBox();
            this.labelBaudRate = new System.Windows.Forms.Label();
            this.comboBoxDataBits = new System.Windows.Forms.ComboBox();
            this.labelDataBits = new System.Windows.Forms.Label();
            this.comboBoxParity = new System.Windows.Forms.ComboBox();
            this.labelParity = new System.Windows.Forms.Label();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.labelComPort = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonApply
            // 
            resources.ApplyResources(this.buttonApply, "buttonApply");
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            // 
            // Cancel
            // 
            resources.ApplyResources(this.Cancel, "Cancel");
            this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel.Name = "Cancel";
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // OK
            // 
            resources.ApplyResources(this.OK, "OK");
            this.OK.Name = "OK";
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // comboBoxBaudRate
            // 
            resources.ApplyResources(this.comboBoxBaudRate, "comboBoxBaudRate");
            this.comboBoxBaudRate.Items.AddRange(new object[] {
            resources.GetString("comboBoxBaudRate.Items"),
            resources.GetString("comboBoxBaudRate.Items1"),
            resources.GetString("comboBoxBaudRate.Items2"),
            resources.GetString("comboBoxBaudRate.Items3"),
            resources.GetString("comboBoxBaudRate.Items4"),
            resources.GetString("comboBoxBaudRate.Items5"),
            resources.GetString("comboBoxBaudRate.Items6"),
            resources.GetString("comboBoxBaudRate.Items7"),
            resources.GetString("comboBoxBaudRate.Items8"),
            resources.GetString("comboBoxBaudRate.Items9")});
            this.comboBoxBaudRate.Name = "comboBoxBaudRate";
            // 
            // labelBaudRate
            // 
            resources.ApplyResources(this.labelBaudRate, "labelBaudRate");
            this.labelBaudRate.Name = "labelBaudRate";
            // 
            // comboBoxDataBits
            // 
            this.comboBoxDataBits.Items.AddRange(new object[] {
            resources.GetString("comboBoxDataBits.Items"),
            resources.GetString("comboBoxDataBits.Items1")});
            resources.ApplyResources(this.comboBoxDataBits, "comboBoxDataBits");
            this.comboBoxDataBits.Name = "comboBoxDataBits";
            // 
            // labelDataBits
            // 
            resources.ApplyResources(this.labelDataBits, "labelDataBits");
            this.labelDataBits.Name = "labelDataBits";
            // 
            // comboBoxParity
            // 
            this.comboBoxParity.Items.AddRange(new object[] {
            resources.GetString("comboBoxParity.Items"),
            resources.GetString("comboBoxParity.Items1"),
            resources.GetString("comboBoxParity.Items2")});
            resources.ApplyResources(this.comboBoxParity, "comboBoxParity");
            this.comboBoxParity.Name = "comboBoxParity";
            // 
            // labelParity
            // 
            resources.ApplyResources(this.labelParity, "labelParity");
            this.labelParity.Name = "labelParity";
            // 
            // buttonHelp
            // 
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // labelComPort
            // 
            this.labelComPort.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.labelComPort, "labelComPort");
            this.labelComPort.Name = "labelComPort";
            // 
            // SerialPortSetupForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.labelComPort);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.labelParity);
            this.Controls.Add(this.comboBoxParity);
            this.Controls.Add(this.labelDataBits);
            this.Controls.Add(this.comboBoxDataBits);
            this.Controls.Add(this.labelBaudRate);
            this.Controls.Add(this.comboBoxBaudRate);
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.OK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SerialPortSetupForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.SerialPortSetupForm_Closing);
            this.ResumeLayout(false);

        }
        #endregion Designer generated methods

        #region Parameter binder methods
        private void InitializeParameters(string port, string serverApplication, object parameterServer)
        {
            paramSet = new ParameterProxySet(parameterServer);

            // Locate parameters
            string pathPrefix = "SensorIOControl/HWPortManager/" + port + "/";

            paramSet.Add(baudrate.Initialize(pathPrefix + BaudrateString));
            paramSet.Add(databit.Initialize(pathPrefix + DatabitString));
            paramSet.Add(parity.Initialize(pathPrefix + ParityString));
            // PortNo is only added to the set and is not attached to a control, so the user cannot
            // edit it here. It is shown through PortNoChanged.
            paramSet.Add(comPort.Initialize(pathPrefix + PortNoString));

            baudrate.Attach(comboBoxBaudRate);
            databit.Attach(comboBoxDataBits);
            parity.Attach(comboBoxParity);

            // Both handlers are hooked up before PollValues is called, so the values the poll
            // returns reach them.
            comPort.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(PortNoChanged);

            paramSet.StateChanged += new ParameterProxySet.StateChangeEventHandler(ParameterSetStateChanged);
            paramSet.PollValues(serverApplication);
        }

        private void TerminateParameters()
        {
            // The handler is detached before Terminate, so ParameterSetStateChanged does not touch
            // the Apply button while the set shuts down.
            paramSet.StateChanged -= new ParameterProxySet.StateChangeEventHandler(ParameterSetStateChanged);
            paramSet.Terminate();
        }

        /// <summary>
        /// The initial value and each later PortNo change update the label; a deleted PortNo
        /// leaves it as it is.
        /// </summary>
        public void PortNoChanged(Object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.ParameterDeleted)
            {
                return;
            }

            labelComPort.Text = args.parameterValue.ToString();
        }
        #endregion

        #region Overriden methods for dialog handling

        private void ParameterSetStateChanged(object sender, EventArgs e)
        {
            // Apply stays enabled only while the set holds edits that have not been committed.
            buttonApply.Enabled = paramSet.HasChanges();
        }

        private void OK_Click(object sender, System.EventArgs e)
        {
            // Changes are committed before closing because the Closing handler terminates the
            // parameter set.
            paramSet.AcceptChanges();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void Cancel_Click(object sender, System.EventArgs e)
        {
            // Nothing is committed, so pending combo box edits are dropped when the Closing
            // handler terminates the set.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void buttonApply_Click(object sender, System.EventArgs e)
        {
            paramSet.AcceptChanges();
            // The check runs again after the commit, so Apply turns off once nothing is pending.
            buttonApply.Enabled = paramSet.HasChanges();
        }

        private void buttonHelp_Click(object sender, System.EventArgs e)
        {
            // Without a help manager from the integrator, the Help button does nothing.
            if (helpManager != null)
            {
                helpManager.ShowHelp(this, "ek6_para_serial_port_setup.html");
            }
        }

        private void SerialPortSetupForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // OK, Cancel and closing the window all raise Closing, so the parameter set is
            // released here no matter how the dialog ends.
            TerminateParameters();
        }
        #endregion

    }
}
#endregion
