// Stand-ins for the dialog base, the service locator, the help interface and the debug log of the
// maker's shared library Lornevia.CommonAndInterfaces, which can't be had here. Only the members
// that the port-setup forms call; written from those callers.
using System;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;

namespace Lornevia.CommonAndInterfaces.Interop.HelpManagement
{
	public interface IHelpMgr
	{
		void ShowHelp(object owner, string page);
	}
}

namespace Lornevia.CommonAndInterfaces.Utility.Logging
{
	public static class MsgLog
	{
		public static void LogDebugMessage(string message)
		{
			Console.Error.WriteLine(message);
		}
	}
}

namespace Lornevia.CommonAndInterfaces.Utility
{
	/// <summary>Finds the services that the host's integrator offers.</summary>
	public class ServiceLocator
	{
		private IServiceProvider integrator;

		public ServiceLocator(object integrator)
		{
			this.integrator = integrator as IServiceProvider;
		}

		public object LocateService(Type service)
		{
			return integrator == null ? null : integrator.GetService(service);
		}
	}

	/// <summary>
	/// A dialog hosted by the system's host program, with OK, Apply, Cancel and Help buttons. The
	/// host creates it, hands in its integrator with SetIntegrator and shows it.
	/// </summary>
	public class BaseForm : Form
	{
		protected Button ButtonOk = new Button();
		protected Button ButtonApply = new Button();
		protected Button ButtonCancel = new Button();
		protected Button ButtonHelp = new Button();
		private bool acquired;

		public BaseForm()
		{
			ButtonOk.Name = "ButtonOk";
			ButtonApply.Name = "ButtonApply";
			ButtonCancel.Name = "ButtonCancel";
			ButtonHelp.Name = "ButtonHelp";
			ButtonApply.Enabled = false;
			ButtonOk.Click += delegate
			{
				AcceptChanges();
				DialogResult = DialogResult.OK;
				Close();
			};
			ButtonApply.Click += delegate { ButtonApply.Enabled = AcceptChanges(); };
			ButtonCancel.Click += delegate
			{
				DialogResult = DialogResult.Cancel;
				Close();
			};
			Controls.AddRange(new Control[] { ButtonOk, ButtonApply, ButtonCancel, ButtonHelp });
		}

		public object Integrator { get; private set; }
		public IParameterServer ParameterServer { get; private set; }
		public IHelpMgr HelpManager { get; private set; }

		/// <summary>The host's call: locates the services through the integrator, then acquires them.</summary>
		public void SetIntegrator(object integrator, params object[] parameters)
		{
			Integrator = integrator;
			ServiceLocator loc = new ServiceLocator(integrator);
			ParameterServer = loc.LocateService(typeof(IParameterServer)) as IParameterServer;
			HelpManager = loc.LocateService(typeof(IHelpMgr)) as IHelpMgr;
			AcquireServices(loc, parameters);
			acquired = true;
		}

		protected virtual void AcquireServices(ServiceLocator loc, object[] parameters)
		{
		}

		protected virtual void ReleaseServices()
		{
		}

		protected virtual bool AcceptChanges()
		{
			return true;
		}

		protected override void OnClosed(EventArgs e)
		{
			if (acquired)
				ReleaseServices();
			acquired = false;
			base.OnClosed(e);
		}
	}
}
