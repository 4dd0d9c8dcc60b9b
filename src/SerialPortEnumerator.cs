/*
 * Collects the machine's serial port names once, at construction, and exposes them through
 * IEnumerable for .NET and COM callers. WMI Win32_SerialPort device IDs are taken first; then Plug
 * and Play entities of the COM port class are scanned, and a COMn name parsed from each display
 * name is added unless already listed. Exceptions during the scan are swallowed, so enumeration
 * can yield a partial or empty list rather than an exception.
 */
using System;
using System.Collections;
using System.Management;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Lornevia.SensorIoManagement.PortSetup 
{
	/// <summary>
	/// COM clients locate and create the class by this GUID and ProgId.
	/// </summary>
	[ComVisible(true), GuidAttribute("FDA69B86-C453-40ce-85B4-8FBC4BF65438"), ProgIdAttribute("Lornevia.PortSetup.SerialPortEnumerator")]
	public class SerialPortEnumerator : IEnumerable
	{
		/// <summary>
		/// Holds names such as COM3; the PnP step avoids duplicates, but the Win32_SerialPort step
		/// adds each DeviceID unchecked.
		/// </summary>
		private ArrayList installedSerialPorts = new ArrayList();

		#region Constructor
		public SerialPortEnumerator()
		{
			try
			{
                // An exception here, such as a null DeviceID, jumps to the outer catch and skips
                // the PnP scan entirely.
                ManagementClass serialPortClass = new ManagementClass("Win32_SerialPort");
                foreach (ManagementObject instance in serialPortClass.GetInstances())
                {
                    installedSerialPorts.Add(instance["DeviceID"].ToString());
                }

				ManagementClass mc = new ManagementClass("Win32_PnPEntity");

                if (mc == null) return; // Don't waste time

                try
                {
                    if (mc.GetInstances() == null) return;

                    foreach (ManagementObject obj in mc.GetInstances())
                    {
                        if (obj != null)
                        {
                            object classGuid = obj["ClassGuid"];
                            if (classGuid != null)
                            {
                                string className = classGuid.ToString();
                                // The class GUID is upper-cased before comparing, so a lower-case
                                // form still matches.
                                if (!String.IsNullOrEmpty(className) &&
                                    className.ToUpper() == "{4D36E978-E325-11CE-BFC1-08002BE10318}") /* GUID_CLASS_COMPORT */
                                {
                                    // Interessting COM port found - fetch the info
                                    String devName = obj["Name"].ToString();
                                    if (!String.IsNullOrEmpty(devName))
                                    {
                                        // Only the name parsing has its own catch, so a failure
                                        // here skips just this device, while one reading Name
                                        // above ends the rest of the PnP loop through the middle
                                        // catch.
                                        try
                                        {
                                            string port = "COM";
                                            // port starts as COM and the parsers append digits.
                                            // For "COM port (COM4)" GetPortName matches the first
                                            // COM, meets a space and fails, leaving port as COM;
                                            // GetPortNameEx then finds "(COM" and yields COM4.
                                            bool found = GetPortName(devName, ref port);

                                            // Check if we have a non-Windows port name?
                                            if (found == false)
                                            {
                                                found = GetPortNameEx(devName, ref port);
                                            }

                                            // A device already reported by Win32_SerialPort is
                                            // skipped; a failed parse leaves port as COM, which
                                            // the found check keeps out.
                                            if (installedSerialPorts.Contains(port) == false)
                                            {
                                                if (found == true)
                                                {
                                                    installedSerialPorts.Add(port);
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            // Continue - something is wrong in the name...
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch(Exception)
                {
                    // Could not fetch object interesting object...
                }
			}
			catch( Exception )
			{
				// Bugger - fetching went wrong...
			}
        }
        #endregion

        #region "Private methods"
        /// <summary>
        /// Check if we are able to parse a none-windows COM port
        /// </summary>
        private bool GetPortNameEx(string name, ref string port)
        {
            // Requires the opening parenthesis and accepts the number only if it is followed by
            // ')' or the end of the name.
            int COMpos = name.IndexOf("(COM");
            bool found = false;
            if (COMpos != -1)
            {
                // found something exotic - convert name to Windows COM name

                try
                {
                    for (int i = COMpos + 4; i < name.Length; i++)
                    {
                        if ((name[i] >= '0') && (name[i] <= '9'))
                        {
                            found = true;
                            port = port + name[i];
                        }
                        else if (name[i] == ')')
                        {
                            break;
                        }
                        else
                        {
                            // A non-digit other than ')' rejects the name, e.g. "(COM4a)" returns
                            // false even though port already holds COM4; "(COM)" also returns
                            // false as no digit is seen.
                            found = false;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // Not parseable COM port
                }
            }

            return found;
        }




		/// <summary>
		/// Makes an attempt to extract the COMx port name from the name of the PnP device 
		/// </summary>
		private static bool GetPortName(string name, ref string port)
		{
			// IndexOf(string) here is case-sensitive and only the first COM occurrence is tried,
			// e.g. "USB Serial (COM7)" yields COM7.
			int COMpos = name.IndexOf("COM");
			bool found = false;
			if(COMpos != -1)
			{
				// found something
				try
				{
					// Digits are taken until the first non-digit, so "COM12 device" gives COM12.
					for(int i = COMpos+3; i < name.Length; i++)
					{
						if((name[i] >= '0') && (name[i] <= '9'))
						{
							port = port + name[i];
							found = true;
						}
						else
							break;
					}
				}
				catch(Exception)
				{
					// Not parseable COM port
				}

			}
			return found;
		}
		#endregion

		/// <summary>
		/// Enumerates the list built at construction; ports attached later need a new instance.
		/// </summary>
		public IEnumerator GetEnumerator()
		{		
			return installedSerialPorts.GetEnumerator();
		}
	}
}
