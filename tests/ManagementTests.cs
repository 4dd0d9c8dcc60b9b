using System.Linq;
using System.Windows.Forms;
using GlacialComponents.Controls;
using Lornevia.SensorIoManagement.PortSetup;
using Xunit;

namespace PortSetup.Tests
{
	public class ManagementTests
	{
		static string[] Row(GlacialList list, int row)
		{
			return list.Items.Cast<GLItem>().ElementAt(row).SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
		}

		[Fact]
		public void RowsShowEachEntrysValuesAndSensors()
		{
			using (Host host = new Host())
			{
				SerialPortManagementForm form = host.Start(new SerialPortManagementForm());
				GlacialList serial = Host.Find<GlacialList>(form, "glacialListSerialPorts");
				GlacialList lan = Host.Find<GlacialList>(form, "glacialListLanPorts");
				Host.Pump(() => serial.Items.Count == 2 && Row(serial, 0)[6] == "Gyro" && lan.Items.Count == 2 && Row(lan, 0)[6] == "Echo Sounder");

				Assert.Equal(new[] { "Serial 1", "COM1", "9600", "8", "None", "NMEA", "Gyro" }, Row(serial, 0));
				Assert.Equal(new[] { "Serial 2", "COM5", "4800", "7", "Even", "Raw", "-" }, Row(serial, 1));
				Assert.Equal(new[] { "Lan Port 1", "127.0.0.1", "5000", "127.0.0.2", "5001", "UDP", "Echo Sounder" }, Row(lan, 0));
			}
		}
	}
}
