#region Using directives

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.IO.Ports;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;

using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Parameter;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility.Logging;

using System.Management;
using System.Management.Instrumentation;
#endregion

namespace Lornevia.SensorIoManagement.PortSetup
{
    #region Type/Object definitions
    [Guid("DDBDF164-279A-4738-B498-7863C4E815FB")]
    [ProgId("Lornevia.PortSetup.SerialPortSearchForm")] 
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SerialPortSearchForm : Lornevia.CommonAndInterfaces.Utility.BaseForm
    {
        /// <summary>
        /// Ties one configured port entry to its PortNo parameter. serialPort holds the entry name
        /// used in the parameter path. GetValue() returns that entry's PortNo, and detected device
        /// names are matched against that value.
        /// </summary>
        private class SerialPortNoParameter : StringParameterProxy
        {
            public string serialPort;
        }

        #endregion Type/Object definitions

        #region Windows Controls

        private Label label1;
        private ListBox listBoxDetectedComPorts;
        private Label label2;
        private ListBox listBoxExistingPorts;
        
        #endregion Windows Controls
        #region Private members
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Data source used to subscribe, to poll, and by the create and delete command parameters.
        /// </summary>
        private string serverApplicationPrefix = "Local";

        // Parameter set for handling port and database mapping
        private ParameterProxySet paramSet;

        // Parameter set for handling port numbers database mapping
        private ParameterProxySet paramSetPorts;

        // Parameters
        private StringParameterProxy availableSerialPorts = new StringParameterProxy();

        // Parameters for creating new serial port
        private StringParameterProxy execute_CreateSerialPort = new StringParameterProxy();
        private StringParameterProxy execute_DeleteSerialPort = new StringParameterProxy();

        private const string AvailableSerialPortsString = "AvailableSerialPorts";

        // List of currently detected ports
        private ArrayList detectedComPorts = new ArrayList();
        #endregion Private members

        #region Constructor/Destructor
        public SerialPortSearchForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SerialPortSearchForm));
            this.label1 = new System.Windows.Forms.Label();
            this.listBoxDetectedComPorts = new System.Windows.Forms.ListBox();
            this.label2 = new System.Windows.Forms.Label();
            this.listBoxExistingPorts = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // ButtonHelp
            // 
            resources.ApplyResources(this.ButtonHelp, "ButtonHelp");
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
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // listBoxDetectedComPorts
            // 
            resources.ApplyResources(this.listBoxDetectedComPorts, "listBoxDetectedComPorts");
            this.listBoxDetectedComPorts.Name = "listBoxDetectedComPorts";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // listBoxExistingPorts
            // 
            resources.ApplyResources(this.listBoxExistingPorts, "listBoxExistingPorts");
            this.listBoxExistingPorts.Name = "listBoxExistingPorts";
            // 
            // SerialPortSearchForm
            // 
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this.listBoxExistingPorts);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.listBoxDetectedComPorts);
            this.Controls.Add(this.label1);
            this.Name = "SerialPortSearchForm";
            this.ShowInTaskbar = false;
            this.Controls.SetChildIndex(this.ButtonHelp, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.listBoxDetectedComPorts, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.ButtonCancel, 0);
            this.Controls.SetChildIndex(this.ButtonApply, 0);
            this.Controls.SetChildIndex(this.ButtonOk, 0);
            this.Controls.SetChildIndex(this.listBoxExistingPorts, 0);
            this.ResumeLayout(false);

        }
        #endregion Designer generated methods

        protected override void AcquireServices(ServiceLocator loc, object[] parameters)
        {
            InitializeParameters(ParameterServer);
        }

        protected override void ReleaseServices()
        {
            TerminateParameters();
        }          
 
        #region Overriden methods for accepting changes
        /// <summary>
        /// Brings the configured entries in line with the scan. An entry whose PortNo matches no
        /// detected name is deleted by entry name. A detected name that matches no PortNo is
        /// created. Example: PortNo values COM1 and COM3 with COM1 and COM4 detected delete the
        /// COM3 entry and create COM4. Matching is exact and case-sensitive, and all deletes are
        /// sent before any create. Nothing is sent until a scan has listed the ports it found.
        /// </summary>
        protected override bool AcceptChanges()
        {
            if (detectedComPorts.Count == 0)
            {
                return false;
            }

            // First check for ports that has been removed, i.e. no longer available on this system
            // and interfaces points and remove those outdated parameters
            ArrayList portsToRemove = new ArrayList();
            foreach (SerialPortNoParameter param in paramSetPorts.Parameters)
            {
                bool found = false;
                foreach (string port in detectedComPorts)
                {
                    if (port == param.GetValue())
                    {
                        found = true;
                        break;
                    }
                }

                if (found == false)
                {
                    portsToRemove.Add(param.serialPort);
                }
            }

            // Find ports that has been created in the system and that is not represented in our ports list
            // then create a new serial port and update the parameter set in the original window
            ArrayList portsToAdd = new ArrayList();
            foreach (string port in detectedComPorts)
            {
                bool found = false;
                foreach (SerialPortNoParameter param in paramSetPorts.Parameters)
                {
                    if (port == param.GetValue())
                    {
                        found = true;
                        break;
                    }
                }

                if (found == false)
                {
                    portsToAdd.Add(port);
                }
            }

            // First remove those ports inn portsToRemove from the system
            foreach (string port in portsToRemove)
            {
                DeletePort(port);
            }

            // Then add those ports in PortsToAdd to the system
            foreach (string port in portsToAdd)
            {
                CreatePort(port);
            }

            return false;
        } 
        #endregion

        #region Parameter binder methods
        private void InitializeParameters(object srv)
        {
            paramSet = new ParameterProxySet(srv);

            // Only get one re-usage of this parameter
            paramSet.Add(availableSerialPorts.Initialize("SensorIOControl/HWPortManager/AvailableSerialPorts"));

            // The command parameters are not added to paramSet, so they get their data source and
            // server directly and are written with Set.
            execute_CreateSerialPort.Initialize("SensorIOControl/HWPortManager/Execute_CreateSerialPort");
            execute_CreateSerialPort.DataSource = serverApplicationPrefix;
            execute_CreateSerialPort.Server = srv;

            execute_DeleteSerialPort.Initialize("SensorIOControl/HWPortManager/Execute_DeleteSerialPort");
            execute_DeleteSerialPort.DataSource = serverApplicationPrefix;
            execute_DeleteSerialPort.Server = srv;

            // Add events for changes of this parameter
            availableSerialPorts.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(AvailableSerialPortsChanged);

            // Subscribe to the value of availableSerialPorts
            paramSet.Subscribe(serverApplicationPrefix);
        }

        private void TerminateParameters()
        {
            paramSet.Terminate();

            // paramSetPorts exists only after a non-initial AvailableSerialPorts value has
            // arrived.
            if (paramSetPorts != null)
            {
                paramSetPorts.Terminate();
            }
        }

        /// <summary>
        /// Null or empty names send nothing. Each call writes one entry name to the command
        /// parameter.
        /// </summary>
        private void CreatePort(string port)
        {
            if ((port != null) && (port.Length > 0))
            {
                execute_CreateSerialPort.Set(port);
            }
        }

        private void DeletePort(string port)
        {
            if ((port != null) && (port.Length > 0))
            {
                execute_DeleteSerialPort.Set(port);
            }
        }

        /// <summary>
        /// Rebuilds the per-entry PortNo set whenever the configured list changes. The value is a
        /// comma-separated list of entry names with no trimming. Example: "COM1,COM2" gives
        /// .../COM1/PortNo and .../COM2/PortNo. Split always returns at least one element, so an
        /// empty string gives one empty entry name.
        /// </summary>
        public void AvailableSerialPortsChanged(Object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.InitialValue)
            {
                return;
            }

            string[] ports = null;
            if (args.parameterValue != null)
            {
                ports = args.parameterValue.ToString().Split(',');
            }

            if ((ports != null) && (ports.Length > 0))
            {
                if (paramSetPorts == null)
                {
                    paramSetPorts = new ParameterProxySet(ParameterServer);
                }
                else
                {
                    // The old set is terminated before it is replaced. The change handler below is
                    // attached only to the new set.
                    paramSetPorts.Terminate();
                    paramSetPorts = null;
                    paramSetPorts = new ParameterProxySet(ParameterServer);
                }

                // Cleared here and refilled by SerialPortNoChanged once the new values are valid.
                listBoxExistingPorts.Items.Clear();

                // Iterate over the available serial ports and setup parameters
                foreach (string port in ports)
                {
                    SerialPortNoParameter param = new SerialPortNoParameter();
                    param.serialPort = port;
                    paramSetPorts.Add(param.Initialize("SensorIOControl/HWPortManager/" + port + "/PortNo"));
                }

                // When we have got all parameter values search for available serial ports on this system
                paramSetPorts.ParameterChanged += new ParameterProxySet.ParameterChangeEventHandler(SerialPortNoChanged);
                // The handler is attached before polling so no returned value is missed.
                paramSetPorts.PollValues(serverApplicationPrefix);
            }
        }

        /// <summary>
        /// Acts only once every PortNo in the set is valid. The scan starts only while
        /// detectedComPorts is empty. After a scan that found ports, later rebuilds reuse that
        /// result. After a scan that found nothing, the next valid change starts another scan.
        /// </summary>
        public void SerialPortNoChanged(Object sender, ParameterProxySet.ParameterChangeEventArgs args)
        {
            if (paramSetPorts.IsValid())
            {
                foreach (SerialPortNoParameter param in paramSetPorts.Parameters)
                {
                    listBoxExistingPorts.Items.Add(param.serialPort + " (" + param.GetValue() + ")");
                }

                if (detectedComPorts.Count == 0)
                {
                    // WMI enumeration runs on its own below-normal thread so the dialog is not
                    // held up while it runs.
                    System.Threading.Thread serialPortSearchThread = new System.Threading.Thread(new System.Threading.ThreadStart(SerialPortSearchThread));
                    serialPortSearchThread.Name = "SerialPortSearchThread";
                    serialPortSearchThread.Priority = System.Threading.ThreadPriority.BelowNormal;
                    serialPortSearchThread.Start();
                }
            }
        }

        /// <summary>
        /// Collects native ports from Win32_SerialPort and USB adapters from Win32_PnPEntity, then
        /// enables Apply if the lists differ in either direction. The names are collected on this
        /// thread and handed to the UI thread, which owns the controls and the lists, only when the
        /// scan has ended and found a port. Any exception ends the scan with only a debug log
        /// entry, and nothing of it is listed.
        /// </summary>
        private void SerialPortSearchThread()
        {
            ArrayList foundComPorts = new ArrayList();
            try
            {
                // Query system for serial ports
                ManagementClass mc = new ManagementClass("Win32_SerialPort");

                // Run the query and iterate through the results        
                foreach (ManagementObject o in mc.GetInstances())
                {
                    foundComPorts.Add(o["DeviceID"].ToString());
                }

                ManagementClass mcUsbPorts = new ManagementClass("Win32_PnPEntity");

                // Run the query and iterate through the results        
                foreach (ManagementObject o in mcUsbPorts.GetInstances())
                {
                    string DeviceID = o["DeviceID"].ToString();
                    // Only USB-enumerated devices of this one device class count as serial
                    // adapters. A device without a driver has no class.
                    if (DeviceID.StartsWith("USB"))
                    {
                        string deviceType = Convert.ToString(o["ClassGuid"]);
                        if (deviceType == "{4D36E978-E325-11CE-BFC1-08002BE10318}")
                        {
                            string name = o["Name"].ToString();
                            // The COM name is cut from the display name at the first "COM",
                            // keeping the digits right after it. Example: "USB Serial Port
                            // (COM12)" gives COM12. "COM" followed by no digit gives a bare "COM".
                            int comStart = name.IndexOf("COM");

                            if (comStart != -1)
                            {
                                string newDeviceId = "COM";
                                for (int i = comStart + 3; i < name.Length; i++)
                                {
                                    if ((name[i] < '0') || (name[i] > '9'))
                                    {
                                        break;
                                    }
                                    newDeviceId += name[i];
                                }
                                foundComPorts.Add(newDeviceId);
                            }
                        }
                    }
                }

                if (foundComPorts.Count > 0)
                {
                    Invoke((MethodInvoker)delegate
                    {
                        detectedComPorts.AddRange(foundComPorts);
                        listBoxDetectedComPorts.Items.AddRange(foundComPorts.ToArray());

                        // Enable APPLY button when serial ports currently in use are different from serial ports detected
                        foreach (string serialPortDetected in detectedComPorts)
                        {
                            // Apply is only ever enabled here, never disabled. It signals that
                            // AcceptChanges would create something (this loop) or delete something (next
                            // loop).
                            bool present = false;
                            foreach (SerialPortNoParameter param in paramSetPorts.Parameters)
                            {
                                if (serialPortDetected == param.GetValue())
                                {
                                    present = true;
                                    break;
                                }
                            }
                            if (present == false)
                            {
                                ButtonApply.Enabled = true;
                            }
                        }

                        // Also enable APPLY button if we are going to remove ports.
                        // I.e. there exist ports on the system not included in the detected list
                        foreach (SerialPortNoParameter param in paramSetPorts.Parameters)
                        {
                            bool present = false;
                            foreach (string serialPortDetected in detectedComPorts)
                            {
                                if (serialPortDetected == param.GetValue())
                                {
                                    present = true;
                                    break;
                                }
                            }
                            if (present == false)
                            {
                                ButtonApply.Enabled = true;
                            }
                        }
                    });
                }
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage(e.Message);
            }
        }

        #endregion
    }
}
