// The host program's part, which the sensor I/O system's own host does: builds the parameter
// server stand-in, the help stand-in and the integrator, creates a hosted form, hands it the
// integrator and runs it.
using System;
using System.IO;
using System.Management.Instrumentation;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Parameter;
using Lornevia.SensorIoManagement.PortSetup;

static class Program
{
	[STAThread]
	static int Main(string[] args)
	{
		if (args.Length < 2 || (args[0] != "manage" && args[0] != "search" && args[0] != "enumerate"))
		{
			Console.Error.WriteLine("usage: PortSetupHost manage|search|enumerate PARAMETERS-FILE [DEVICES-FILE]");
			return 2;
		}
		if (args.Length > 2)
			StandInSettings.DevicesFile = args[2];

		if (args[0] == "enumerate")
		{
			foreach (string name in new SerialPortEnumerator())
				Console.WriteLine(name);
			return 0;
		}

		MemoryParameterServer server = new MemoryParameterServer(File.ReadAllLines(args[1]));
		HostIntegrator integrator = new HostIntegrator(server, new ConsoleHelpManager());
		BaseForm form = args[0] == "manage" ? (BaseForm)new SerialPortManagementForm() : new SerialPortSearchForm();
		form.SetIntegrator(integrator);
		Application.Run(form);
		return 0;
	}
}
