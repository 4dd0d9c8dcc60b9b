/*
 * Tests the serial port search window and the enumerator against device lines read from the file
 * set in StandInSettings.DevicesFile. Each line names a class followed by "Key=value" fields.
 * DevicesFile is static and changed by each test, so every test sets it before building anything.
 */
using System.IO;
using System.Linq;
using System.Management.Instrumentation;
using System.Threading;
using System.Windows.Forms;
using Lornevia.SensorIoManagement.PortSetup;
using Xunit;

namespace PortSetup.Tests
{
	public class SearchTests
	{
		/// <summary>
		/// Written into the ClassGuid fields below; the lowercase copy is still matched, as the
		/// first expected name shows.
		/// </summary>
		const string Ports = "{4D36E978-E325-11CE-BFC1-08002BE10318}";

		[Fact]
		public void ApplyDeletesTheUndetectedEntryThenCreatesTheNewPort()
		{
			StandInSettings.DevicesFile = Host.File("devices.txt");
			using (Host host = new Host())
			{
				SerialPortSearchForm form = host.Start(new SerialPortSearchForm());
				Button apply = Host.Find<Button>(form, "ButtonApply");
				int enabledOn = 0;
				// Records which thread raised the change, proving that Apply is enabled on the
				// test's UI thread.
				apply.EnabledChanged += delegate { enabledOn = Thread.CurrentThread.ManagedThreadId; };
				Host.Pump(() => apply.Enabled);
				Assert.Equal(Thread.CurrentThread.ManagedThreadId, enabledOn);
				Assert.Equal(new object[] { "Serial 1 (COM1)", "Serial 2 (COM5)" }, Host.Find<ListBox>(form, "listBoxExistingPorts").Items.Cast<object>());
				// The sample's driverless USB device, which has no class, is passed over.
				Assert.Equal(new object[] { "COM1", "COM7" }, Host.Find<ListBox>(form, "listBoxDetectedComPorts").Items.Cast<object>());

				apply.PerformClick();
				// The delete for Serial 2, whose COM5 was not detected, comes before the create
				// for COM7, which has no entry; Serial 1 matches COM1 and is left alone.
				Assert.Equal(new[] { "[Local] SensorIOControl/HWPortManager/Execute_DeleteSerialPort=Serial 2", "[Local] SensorIOControl/HWPortManager/Execute_CreateSerialPort=COM7" }, host.Output);
			}
			// A scan that found nothing deletes nothing.
			StandInSettings.DevicesFile = null;
			using (Host host = new Host())
			{
				SerialPortSearchForm form = host.Start(new SerialPortSearchForm());
				Host.Pump(() => Host.Find<ListBox>(form, "listBoxExistingPorts").Items.Count == 2);
				Host.Click(form, "ButtonOk");
				Assert.Empty(host.Output);
			}
		}

		[Fact]
		public void EnumeratorYieldsSerialPortsThenParsedPnPNames()
		{
			StandInSettings.DevicesFile = Host.File("devices.txt");
			// Names from serial port lines come first, then names taken from PnP entries.
			Assert.Equal(new object[] { "COM1", "COM7", "COM4" }, new SerialPortEnumerator().Cast<object>());
		}

		[Fact]
		public void EnumeratorParsesDigitRunsAndSkipsNamesAlreadyFound()
		{
			string file = Path.GetTempFileName();
			File.WriteAllLines(file, new[]
			{
				"Win32_SerialPort|DeviceID=COM1",
				"Win32_PnPEntity|DeviceID=X\\1|ClassGuid=" + Ports.ToLower() + "|Name=COM12 Modem",
				"Win32_PnPEntity|DeviceID=X\\2|ClassGuid=" + Ports + "|Name=XCOMM Port (COM4)",
				"Win32_PnPEntity|DeviceID=X\\3|ClassGuid=" + Ports + "|Name=USB Serial Port (COM1)",
				"Win32_PnPEntity|DeviceID=X\\4|ClassGuid=" + Ports + "|Name=XCOMM Port (COMx)",
			});
			StandInSettings.DevicesFile = file;
			try
			{
				// "COM12 Modem" gives COM12, and "XCOMM" is passed over because no digits follow
				// its COM. The second USB COM1 is skipped as already found, and "(COMx)" has no
				// digits, so it gives nothing.
				Assert.Equal(new object[] { "COM1", "COM12", "COM4" }, new SerialPortEnumerator().Cast<object>());
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
