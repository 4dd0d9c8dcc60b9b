// Stand-ins for the host program's part: the sensor I/O system's host, which creates the hosted
// forms and hands them its integrator, is not rebuilt. HostIntegrator offers the parameter server
// and the help manager to ServiceLocator; ConsoleHelpManager prints the help page it is asked for.
using System;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;

namespace Lornevia.CommonAndInterfaces.Utility
{
	public class HostIntegrator : IServiceProvider
	{
		private IParameterServer parameterServer;
		private IHelpMgr helpManager;

		public HostIntegrator(IParameterServer parameterServer, IHelpMgr helpManager)
		{
			this.parameterServer = parameterServer;
			this.helpManager = helpManager;
		}

		public object GetService(Type service)
		{
			if (service == typeof(IParameterServer))
				return parameterServer;
			if (service == typeof(IHelpMgr))
				return helpManager;
			return null;
		}
	}

	public class ConsoleHelpManager : IHelpMgr
	{
		public void ShowHelp(object owner, string page)
		{
			Console.WriteLine("help: " + page);
		}
	}
}
