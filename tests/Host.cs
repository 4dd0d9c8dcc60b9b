using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Parameter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PortSetup.Tests
{
	/// <summary>
	/// Joins the forms as the example host does: the parameter server stand-in loaded with the
	/// sample values, the integrator, and the UI loop pumped on this thread. Each "path=value" line
	/// given overrides the sample; a bare path drops it.
	/// </summary>
	sealed class Host : IDisposable
	{
		public readonly MemoryParameterServer Server;
		public readonly HostIntegrator Integrator;
		private readonly StringWriter output = new StringWriter();
		private readonly TextWriter oldOut = Console.Out;

		public Host(params string[] lines)
		{
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			string sample = File("parameters.txt");
			Server = new MemoryParameterServer(System.IO.File.ReadAllLines(sample).Where(l => !lines.Contains(l.Split('=')[0])).Concat(lines));
			Integrator = new HostIntegrator(Server, new ConsoleHelpManager());
			Console.SetOut(output);
		}

		public static string File(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
		}

		/// <summary>What the server stand-in and the help stand-in printed, one line each.</summary>
		public string[] Output
		{
			get { return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries); }
		}

		public T Start<T>(T form) where T : BaseForm
		{
			form.SetIntegrator(Integrator);
			form.Show();
			return form;
		}

		public static void Pump(Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(watch.ElapsedMilliseconds < 10000, "timed out waiting for the UI");
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Application.DoEvents();
		}

		public static T Find<T>(Control root, string name) where T : Control
		{
			return (T)root.Controls.Find(name, true).Single();
		}

		public static void Click(Control root, string name)
		{
			Find<Button>(root, name).PerformClick();
		}

		/// <summary>Acts on the first open form of type T once it shows, from within its modal loop.</summary>
		public static void WhenShown<T>(Action<T> act) where T : Form
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 20;
			timer.Tick += delegate
			{
				T form = Application.OpenForms.OfType<T>().FirstOrDefault();
				if (form != null && form.Visible)
				{
					timer.Dispose();
					act(form);
				}
			};
			timer.Start();
		}

		public void Dispose()
		{
			Console.SetOut(oldOut);
			foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
				form.Close();
			Application.DoEvents();
		}
	}
}
