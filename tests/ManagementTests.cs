/*
 * Drives the port management window end to end. Each test builds a Host, whose server holds the
 * sample parameters with any override lines applied, and shows the form through it. It then pumps
 * the message loop until the list updates arrive, clicks buttons, and checks the grid cells and
 * colours or the "[Local] path=value" and "help: page" lines captured from the console. Rows,
 * Cells and Colours look up the GlacialList grids by control name, so every check depends on those
 * names and on the column order. Modal dialogs are driven through Host.WhenShown, which must be
 * armed before the click that opens them, because that click returns only once the dialog closes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GlacialComponents.Controls;
using Lornevia.SensorIoManagement.PortSetup;
using Xunit;

namespace PortSetup.Tests
{
	public class ManagementTests
	{
		/// <summary>
		/// Every command the form writes shows up in Output as this prefix followed by
		/// "Execute_...=argument".
		/// </summary>
		const string Prefix = "[Local] SensorIOControl/HWPortManager/";

		/// <summary>
		/// Returns a snapshot array that does not follow later changes, so Pump conditions call it
		/// again on each pass.
		/// </summary>
		static GLItem[] Rows(Form form, string list)
		{
			return Host.Find<GlacialList>(form, list).Items.Cast<GLItem>().ToArray();
		}

		/// <summary>
		/// The first subitem is the row name, so index 6 is the sensor column in both grids, for
		/// example "Gyro" for Serial 1.
		/// </summary>
		static string[] Cells(GLItem row)
		{
			return row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
		}

		/// <summary>
		/// Distinct collapses a row whose cells share one background to a single colour, so a
		/// one-element result means the whole row has that colour.
		/// </summary>
		static Color[] Colours(GLItem row)
		{
			return row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.BackColor).Distinct().ToArray();
		}

		/// <summary>Shows the window and waits until Serial 1 is coloured and its sensor listed.</summary>
		static SerialPortManagementForm Start(Host host)
		{
			SerialPortManagementForm form = host.Start(new SerialPortManagementForm());
			// The rows, the sensor cell and the colour can show up at different times, so all
			// three are awaited before any test reads the grid.
			Host.Pump(() => Rows(form, "glacialListSerialPorts").Length > 0 && Cells(Rows(form, "glacialListSerialPorts")[0])[6] == "Gyro"
				&& Rows(form, "glacialListSerialPorts")[0].SubItems[0].BackColor == Color.PaleGreen);
			return form;
		}

		static void Select(Form form, string list, string name)
		{
			// Single throws if the name is missing or appears twice; the remove and monitor
			// buttons act on the selected row.
			Rows(form, list).Single(r => r.Text == name).Selected = true;
		}

		[Fact]
		public void RowsShowEachEntrysValuesAndSensors()
		{
			using (Host host = new Host())
			{
				SerialPortManagementForm form = Start(host);
				// The LAN grid fills separately from the serial one, so it needs its own wait.
				Host.Pump(() => Rows(form, "glacialListLanPorts").Length == 2 && Cells(Rows(form, "glacialListLanPorts")[0])[6] == "Echo Sounder");

				// Serial columns run name, COM port, baudrate, databits, parity, protocol, sensor;
				// "-" marks an entry that no sensor uses.
				Assert.Equal(new[] { "Serial 1", "COM1", "9600", "8", "None", "NMEA", "Gyro" }, Cells(Rows(form, "glacialListSerialPorts")[0]));
				Assert.Equal(new[] { "Serial 2", "COM5", "4800", "7", "Even", "Raw", "-" }, Cells(Rows(form, "glacialListSerialPorts")[1]));
				Assert.Equal(new[] { "Lan Port 1", "127.0.0.1", "5000", "127.0.0.2", "5001", "UDP", "Echo Sounder" }, Cells(Rows(form, "glacialListLanPorts")[0]));
				Assert.Equal(new[] { "Lan Port 2", "127.0.0.9", "6000", "127.0.0.3", "6001", "TCP", "-" }, Cells(Rows(form, "glacialListLanPorts")[1]));

				// A republished list keeps the sensors of its rows.
				GLItem before = Rows(form, "glacialListSerialPorts")[0];
				// Publishing the same names again rebuilds the rows, which the wait detects as a
				// new first item, and the sensor cell must be filled again rather than left empty.
				host.Server.Write("Local", "SensorIOControl/HWPortManager/AvailableSerialPorts", "Serial 1,Serial 2");
				Host.Pump(() => Rows(form, "glacialListSerialPorts")[0] != before && Cells(Rows(form, "glacialListSerialPorts")[0])[1] == "COM1");
				Assert.Equal("Gyro", Cells(Rows(form, "glacialListSerialPorts")[0])[6]);

				// Once closed, the window follows no sensor.
				GLItem serial1 = Rows(form, "glacialListSerialPorts")[0];
				// After Close, a sensor write must not reach the old row: the captured item still
				// reads "Gyro" once DoEvents has run any posted update.
				form.Close();
				host.Server.Write("Local", "SensorIOControl/Sensors/Gyro/PortNo", "Serial 2");
				Application.DoEvents();
				Assert.Equal("Gyro", Cells(serial1)[6]);
			}
		}

		[Fact]
		public void AddSerialPortOffersTheFreeResourcesAndCreatesTheChosenOne()
		{
			using (Host host = new Host())
			{
				SerialPortManagementForm form = Start(host);
				// Set inside the picker callback, which runs in the picker's modal loop before the
				// click below returns.
				object[] offered = null;
				Host.WhenShown<AddSerialPortForm>(picker =>
				{
					ListBox list = Host.Find<ListBox>(picker, "listBoxComPorts");
					offered = list.Items.Cast<object>().ToArray();
					list.SelectedItem = "COM3";
					Host.Click(picker, "buttonOK");
				});
				Host.Click(form, "buttonAddSerialPort");

				// Only the COM resources no row uses are offered; COM1 and COM5 belong to the two
				// rows.
				Assert.Equal(new object[] { "COM2", "COM3" }, offered);
				// Single also proves that the click wrote exactly one parameter.
				Assert.Equal(Prefix + "Execute_CreateSerialPort=COM3", host.Output.Single());

				// OK with nothing to pick returns no port.
				AddSerialPortForm empty = new AddSerialPortForm(new System.Collections.ArrayList());
				empty.Show();
				Host.Click(empty, "buttonOK");
				Assert.Equal(DialogResult.OK, empty.DialogResult);
				Assert.Null(empty.selectedPort);
			}
		}

		[Fact]
		public void RemoveSerialPortDeletesTheSelectedEntry()
		{
			using (Host host = new Host())
			{
				SerialPortManagementForm form = Start(host);
				Select(form, "glacialListSerialPorts", "Serial 2");
				Host.Click(form, "buttonRemoveSerialPort");

				// The delete command carries the entry's name, not its COM port.
				Assert.Equal(Prefix + "Execute_DeleteSerialPort=Serial 2", host.Output.Single());
			}
		}

		[Fact]
		public void AddLanPortCreatesTheNumberAboveTheHighest()
		{
			// The highest number is 4, so the new entry is "Lan Port 5"; the gaps at 2 and 3 are
			// not reused.
			using (Host host = new Host("SensorIOControl/HWPortManager/AvailableLanPorts=Lan Port 1,Lan Port 4"))
			{
				SerialPortManagementForm form = Start(host);
				Host.Pump(() => Rows(form, "glacialListLanPorts").Length == 2);
				Host.Click(form, "buttonAddLanPort");

				Assert.Equal(Prefix + "Execute_CreateLanPort=Lan Port 5", host.Output.Single());
			}
		}

		[Fact]
		public void LanNumberingStartsAtOneWithoutAListAndSkipsNamesWithoutANumber()
		{
			using (Host host = new Host("SensorIOControl/HWPortManager/AvailableLanPorts"))
			{
				// A bare path drops the sample's LAN list, so numbering starts from 1 even though
				// no LAN rows are awaited.
				Host.Click(Start(host), "buttonAddLanPort");
				Assert.Equal(Prefix + "Execute_CreateLanPort=Lan Port 1", host.Output.Single());
			}
			// "Spare" has no number and is ignored, so the highest is 2 and the new one is 3.
			using (Host host = new Host("SensorIOControl/HWPortManager/AvailableLanPorts=Lan Port 2,Spare"))
			{
				SerialPortManagementForm form = Start(host);
				Host.Pump(() => Rows(form, "glacialListLanPorts").Length == 2);
				Host.Click(form, "buttonAddLanPort");

				Assert.Equal(Prefix + "Execute_CreateLanPort=Lan Port 3", host.Output.Single());
			}
		}

		[Fact]
		public void RemoveLanPortDeletesTheSelectedEntry()
		{
			using (Host host = new Host())
			{
				SerialPortManagementForm form = Start(host);
				Host.Pump(() => Rows(form, "glacialListLanPorts").Length == 2);
				Select(form, "glacialListLanPorts", "Lan Port 1");
				Host.Click(form, "buttonRemoveLanPort");

				Assert.Equal(Prefix + "Execute_DeleteLanPort=Lan Port 1", host.Output.Single());
			}
		}

		[Fact]
		public void RowColoursFollowTheAvailableResources()
		{
			using (Host host = new Host())
			{
				SerialPortManagementForm form = Start(host);
				// Rows are PaleGreen when their resource is among the available ones and IndianRed
				// otherwise; this waits for the last LAN colour to be applied.
				Host.Pump(() => Colours(Rows(form, "glacialListLanPorts")[1]).SequenceEqual(new[] { Color.IndianRed }));

				Assert.Equal(new[] { Color.PaleGreen }, Colours(Rows(form, "glacialListSerialPorts")[0]));
				Assert.Equal(new[] { Color.IndianRed }, Colours(Rows(form, "glacialListSerialPorts")[1]));
				Assert.Equal(new[] { Color.PaleGreen }, Colours(Rows(form, "glacialListLanPorts")[0]));
				Assert.True(Host.Find<Button>(form, "buttonAddSerialPort").Enabled);
			}
			// Every COM resource is used by a row: nothing to add.
			using (Host host = new Host("SensorIOControl/HWPortManager/AvailableComPorts=COM1,COM5"))
			{
				SerialPortManagementForm form = Start(host);
				Host.Pump(() => Rows(form, "glacialListSerialPorts")[1].SubItems[0].BackColor == Color.PaleGreen);

				Assert.False(Host.Find<Button>(form, "buttonAddSerialPort").Enabled);
			}
			// An empty entry list: no row, and every COM resource free to add.
			using (Host host = new Host("SensorIOControl/HWPortManager/AvailableSerialPorts="))
			{
				// With no rows, the Start helper would wait forever for Serial 1, so the test
				// waits for Add to become enabled instead.
				SerialPortManagementForm form = host.Start(new SerialPortManagementForm());
				Host.Pump(() => Host.Find<Button>(form, "buttonAddSerialPort").Enabled);
				Assert.Empty(Rows(form, "glacialListSerialPorts"));
			}
		}

		[Fact]
		public void MonitorShowsTheEntrysValuesAndFollowsLaterWrites()
		{
			using (Host host = new Host())
			{
				SerialPortManagementForm form = Start(host);
				Select(form, "glacialListSerialPorts", "Serial 1");
				Host.Click(form, "buttonMonitorSerialPort");
				// The monitor opens without blocking, so it is already listed among the open forms
				// when the click returns.
				SerialPortMonitorForm monitor = Application.OpenForms.OfType<SerialPortMonitorForm>().Single();
				ListBox values = Host.Find<ListBox>(monitor, "listBoxValues");
				// Lines read "Name: value" in a fixed order; waiting for the fifth means all five
				// are filled.
				Host.Pump(() => (string)values.Items[4] == "Protocol: NMEA");

				Assert.Equal(new object[] { "PortNo: COM1", "Baudrate: 9600", "Databit: 8", "Parity: None", "Protocol: NMEA" }, values.Items.Cast<object>());
				// A later write to one entry parameter updates only its own line, here index 1.
				host.Server.Write("Local", "SensorIOControl/HWPortManager/Serial 1/Baudrate", "19200");
				Host.Pump(() => (string)values.Items[1] == "Baudrate: 19200");

				// A LAN row opens a monitor of the LAN parameters.
				Select(form, "glacialListLanPorts", "Lan Port 2");
				Host.Click(form, "buttonMonitorLanPort");
				// Last picks the new LAN monitor, because the serial monitor is still open.
				values = Host.Find<ListBox>(Application.OpenForms.OfType<SerialPortMonitorForm>().Last(), "listBoxValues");
				Host.Pump(() => (string)values.Items[4] == "Protocol: TCP");
				Assert.Equal("LOCAL IP ADDRESS: 127.0.0.9", values.Items[0]);
			}
		}

		[Fact]
		public void HelpAsksForEachDialogsPage()
		{
			using (Host host = new Host())
			{
				SerialPortManagementForm form = Start(host);
				Host.Click(form, "ButtonHelp");
				Host.WhenShown<AddSerialPortForm>(picker =>
				{
					Host.Click(picker, "buttonHelp");
					Host.Click(picker, "buttonCancel");
				});
				Host.Click(form, "buttonAddSerialPort");
				// Built directly from an entry name, a server name and the integrator, outside the
				// management window.
				SerialPortSetupForm setup = new SerialPortSetupForm("Serial 1", "Local", host.Integrator);
				setup.Show();
				Host.Click(setup, "buttonHelp");

				// One line per help request, in click order; cancelling the picker writes no
				// parameter.
				Assert.Equal(new[] { "help: er6_para_port_management.html", "help: ek6_para_add_species.html", "help: ek6_para_serial_port_setup.html" }, host.Output);
			}
		}
	}
}
