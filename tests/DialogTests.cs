/*
 * Drives the serial and LAN setup dialogs against a test host seeded with parameter lines and
 * checks the exact lines written to the parameter server, each in the form "[source] path=value".
 * Each test opens a dialog, waits with Host.Pump until the server's values show in named controls,
 * edits those controls, then closes with a named button. Comparing the whole output also shows
 * that opening a dialog and reading its values writes nothing.
 */
using System.Linq;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.SensorIoManagement.PortSetup;
using Xunit;

namespace PortSetup.Tests
{
	public class DialogTests
	{
		/// <summary>
		/// Prefix of every write to the Lan Port 1 entry from the data source Local.
		/// </summary>
		const string Lan1 = "[Local] SensorIOControl/HWPortManager/Lan Port 1/";

		static SerialPortSetupForm SerialSetup(Host host)
		{
			SerialPortSetupForm form = new SerialPortSetupForm("Serial 1", "Local", host.Integrator);
			form.Show();
			// Waiting for both the COM label and the parity text means the assertions below read
			// delivered values.
			Host.Pump(() => Host.Find<Label>(form, "labelComPort").Text == "COM1" && Host.Find<ComboBox>(form, "comboBoxParity").Text == "None");
			return form;
		}

		static LanPortSetupForm LanSetup(Host host, bool local, string secondSource)
		{
			LanPortSetupForm form = new LanPortSetupForm("Lan Port 1", "Local", host.Integrator, local, true, secondSource);
			form.Show();
			Host.Pump(() => Host.Find<ComboBox>(form, "comboBoxLocalIP").Text == "127.0.0.1");
			return form;
		}

		static void TypeAddress(Form form, string address)
		{
			// Sets the inner text box of the address control, so the change takes the same path as
			// typing.
			Host.Find<TextBox>(form, "textBoxAddress").Text = address;
		}

		[Fact]
		public void SerialSetupShowsTheEntryAndWritesEditsOnApplyAndOkOnly()
		{
			using (Host host = new Host())
			{
				SerialPortSetupForm form = SerialSetup(host);
				Button apply = Host.Find<Button>(form, "buttonApply");
				Assert.Equal("Serial 1 Setup", form.Text);
				Assert.Equal("9600", Host.Find<ComboBox>(form, "comboBoxBaudRate").Text);
				Assert.Equal("8", Host.Find<ComboBox>(form, "comboBoxDataBits").Text);
				// Apply starts disabled, becomes enabled on an edit and is disabled again once
				// Apply has written it.
				Assert.False(apply.Enabled);

				Host.Find<ComboBox>(form, "comboBoxBaudRate").SelectedItem = "19200";
				Assert.True(apply.Enabled);
				apply.PerformClick();
				Assert.False(apply.Enabled);
				Host.Find<ComboBox>(form, "comboBoxBaudRate").SelectedItem = "38400";
				Host.Click(form, "OK");

				form = SerialSetup(host);
				Host.Find<ComboBox>(form, "comboBoxBaudRate").SelectedItem = "57600";
				// Cancel after an edit writes nothing, so 57600 is absent from the expected
				// output.
				Host.Click(form, "Cancel");

				Assert.Equal(new[] { "[Local] SensorIOControl/HWPortManager/Serial 1/Baudrate=19200", "[Local] SensorIOControl/HWPortManager/Serial 1/Baudrate=38400" }, host.Output);
			}
		}

		[Fact]
		public void LanSetupOffersTheAvailableAddressesAndWritesEditsOnOk()
		{
			using (Host host = new Host())
			{
				LanPortSetupForm form = LanSetup(host, true, null);
				Assert.Equal(new object[] { "127.0.0.1", "127.0.1.1" }, Host.Find<ComboBox>(form, "comboBoxLocalIP").Items.Cast<object>());
				Assert.Equal("127.0.0.2", Host.Find<IpAddressUserControl>(form, "ipAddressUserControl1").IpAddress);

				Host.Find<NumericUpDown>(form, "numericUpDownLocalPort").Value = 5005;
				TypeAddress(form, "127.0.0.5");
				Host.Click(form, "buttonOK");

				// The expected order is the local port first, then the remote address.
				Assert.Equal(new[] { Lan1 + "LOCAL PORT=5005", Lan1 + "REMOTE IP ADDRESS=127.0.0.5" }, host.Output);
			}
		}

		[Fact]
		public void RemoteOnlySetupWritesTheSecondSourceThenReinitializes()
		{
			const string Echo = "SensorIOControl/Modules/Echo/";
			using (Host host = new Host(Echo + "MODE=0", Echo + "REMOTE IP ADDRESS=127.0.0.2"))
			{
				LanPortSetupForm form = LanSetup(host, false, Echo);
				Host.Find<ComboBox>(form, "comboBoxCommunicationMode").SelectedIndex = 1;
				TypeAddress(form, "127.0.0.6");
				Host.Click(form, "buttonOK");

				string[] output = host.Output;
				Assert.Contains("[Local] " + Echo + "MODE=1", output);
				Assert.Contains("[Local] " + Echo + "REMOTE IP ADDRESS=127.0.0.6", output);
				// Contains leaves the order of the mode and address writes open; only the
				// reinitialize command must come last.
				Assert.Equal("[Local] " + Echo + "ReinitializeCommunication=1", output.Last());
			}
		}

		[Fact]
		public void EmptySecondSourceFallsBackAndMalformedAddressKeepsTheControl()
		{
			using (Host host = new Host("SensorIOControl/HWPortManager/Lan Port 1/MODE=1", "SensorIOControl/HWPortManager/Lan Port 1/REMOTE IP ADDRESS=not an address"))
			{
				// With an empty second source the writes go to the HWPortManager entry, as the
				// Lan1 prefix in the last assertion shows.
				LanPortSetupForm form = LanSetup(host, false, "");
				Host.Pump(() => Host.Find<ComboBox>(form, "comboBoxCommunicationMode").SelectedIndex == 1);
				Assert.Equal("0.0.0.0", Host.Find<IpAddressUserControl>(form, "ipAddressUserControl1").IpAddress);

				Host.Click(form, "buttonOK");
				Assert.Equal(Lan1 + "ReinitializeCommunication=1", host.Output.Last());
			}
		}
	}
}
