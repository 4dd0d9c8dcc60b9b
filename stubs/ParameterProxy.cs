// Stand-in for the parameter proxies of the maker's shared library Lornevia.CommonAndInterfaces,
// which can't be had here. Only the members that the port-setup forms call; written from those
// callers. A proxy mirrors one parameter path of the parameter server; values are delivered after
// the call that asks for them has returned, posted to the SynchronizationContext current at that
// call (the UI thread's), or to a pool thread where there is none.
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
	public class ParameterProxy
	{
		public delegate void ValueChangeEventHandler(object sender, ValueChangeEventArgs args);

		public enum ChangeType { InitialValue, ValueChanged, ParameterDeleted }

		public class ValueChangeEventArgs : EventArgs
		{
			public ChangeType changeType;
			public object parameterValue;
		}

		public event ValueChangeEventHandler ValueChangeEvent;

		public string DataSource;
		public object Server;
		internal ParameterProxySet ProxySet;

		private string path;
		private object value;
		private object staged;
		private bool pending;
		private Action serverChanged;
		// Bumped by Terminate, so that deliveries posted before it are dropped.
		private int generation;

		public ParameterProxy Initialize(string path)
		{
			this.path = path;
			return this;
		}

		public bool IsValid()
		{
			return Value != null;
		}

		/// <summary>Reads the server once, then keeps the value current until Terminate.</summary>
		public void Subscribe()
		{
			IParameterServer server = (IParameterServer)Server;
			SynchronizationContext context = SynchronizationContext.Current;
			int current = generation;
			serverChanged = delegate { Post(context, current); };
			server.Subscribe(DataSource, path, serverChanged);
			Post(context, current);
		}

		internal void Poll()
		{
			Post(SynchronizationContext.Current, generation);
		}

		internal void Terminate()
		{
			generation++;
			if (serverChanged != null)
				((IParameterServer)Server).Unsubscribe(DataSource, path, serverChanged);
			serverChanged = null;
		}

		private void Post(SynchronizationContext context, int expected)
		{
			SendOrPostCallback deliver = delegate
			{
				if (generation == expected)
					Deliver(((IParameterServer)Server).Read(DataSource, path));
			};
			if (context != null)
				context.Post(deliver, null);
			else
				ThreadPool.QueueUserWorkItem(delegate { deliver(null); });
		}

		private void Deliver(object raw)
		{
			value = Convert(raw);
			ValueChangeEventArgs args = new ValueChangeEventArgs();
			args.changeType = ChangeType.ValueChanged;
			args.parameterValue = value;
			if (ValueChangeEvent != null)
				ValueChangeEvent(this, args);
			if (ProxySet != null)
				ProxySet.OnDelivered();
		}

		/// <summary>Turns what the server holds into this proxy's value type.</summary>
		protected virtual object Convert(object raw)
		{
			return raw;
		}

		/// <summary>The staged value while one is pending, else the server's.</summary>
		protected object Value
		{
			get { return pending ? staged : value; }
		}

		protected void Stage(object v)
		{
			pending = !Equals(v, value);
			staged = pending ? v : null;
			if (ProxySet != null)
				ProxySet.OnStateChanged();
		}

		internal bool HasChanges
		{
			get { return pending; }
		}

		internal void Accept()
		{
			if (!pending)
				return;
			Write(staged);
			value = staged;
			pending = false;
			staged = null;
		}

		/// <summary>Writes at once, without staging.</summary>
		protected void Write(object v)
		{
			((IParameterServer)Server).Write(DataSource, path, v);
		}
	}

	public class StringParameterProxy : ParameterProxy
	{
		protected override object Convert(object raw)
		{
			return raw == null ? null : raw.ToString();
		}

		public string GetValue()
		{
			return (string)Value;
		}

		public void SetValue(string v)
		{
			Stage(v);
		}

		public void Set(string v)
		{
			Write(v);
		}
	}

	public class IntParameterProxy : ParameterProxy
	{
		protected override object Convert(object raw)
		{
			return raw == null ? null : (object)System.Convert.ToInt32(raw);
		}

		public void SetValue(int v)
		{
			Stage(v);
		}

		public void Set(int v)
		{
			Write(v);
		}
	}

	/// <summary>Shows each delivered value in a ComboBox (its text) or a NumericUpDown, and stages the user's edits.</summary>
	public class GUIStringParameter : StringParameterProxy
	{
		private bool showing;

		public void Attach(Control control)
		{
			ValueChangeEvent += delegate(object sender, ValueChangeEventArgs args)
			{
				showing = true;
				NumericUpDown upDown = control as NumericUpDown;
				if (upDown != null)
				{
					if (args.parameterValue != null)
						upDown.Value = decimal.Parse((string)args.parameterValue);
				}
				else
					control.Text = (string)args.parameterValue;
				showing = false;
			};
			EventHandler edited = delegate
			{
				if (!showing)
					SetValue(control is NumericUpDown ? ((NumericUpDown)control).Value.ToString() : control.Text);
			};
			if (control is NumericUpDown)
				((NumericUpDown)control).ValueChanged += edited;
			else
				control.TextChanged += edited;
		}
	}

	/// <summary>Shows each delivered value as a ComboBox's SelectedIndex, and stages the user's choice.</summary>
	public class GUIIntParameter : IntParameterProxy
	{
		private bool showing;

		public void Attach(ComboBox comboBox)
		{
			ValueChangeEvent += delegate(object sender, ValueChangeEventArgs args)
			{
				showing = true;
				if (args.parameterValue != null)
					comboBox.SelectedIndex = (int)args.parameterValue;
				showing = false;
			};
			comboBox.SelectedIndexChanged += delegate
			{
				if (!showing)
					SetValue(comboBox.SelectedIndex);
			};
		}
	}

	/// <summary>A group of proxies read from one server and data source.</summary>
	public class ParameterProxySet
	{
		public delegate void StateChangeEventHandler(object sender, EventArgs e);
		public delegate void ParameterChangeEventHandler(object sender, ParameterChangeEventArgs args);

		public class ParameterChangeEventArgs : EventArgs
		{
		}

		public event StateChangeEventHandler StateChanged;
		public event ParameterChangeEventHandler ParameterChanged;

		private object server;
		private ArrayList parameters = new ArrayList();

		public ParameterProxySet(object server)
		{
			this.server = server;
		}

		public IEnumerable Parameters
		{
			get { return parameters; }
		}

		public void Add(ParameterProxy proxy)
		{
			proxy.Server = server;
			proxy.ProxySet = this;
			parameters.Add(proxy);
		}

		public void Subscribe(string dataSource)
		{
			foreach (ParameterProxy proxy in parameters)
			{
				proxy.DataSource = dataSource;
				proxy.Subscribe();
			}
		}

		public void PollValues(string dataSource)
		{
			foreach (ParameterProxy proxy in parameters)
			{
				proxy.DataSource = dataSource;
				proxy.Poll();
			}
		}

		public void Terminate()
		{
			foreach (ParameterProxy proxy in parameters)
				proxy.Terminate();
		}

		public bool IsValid()
		{
			foreach (ParameterProxy proxy in parameters)
				if (!proxy.IsValid())
					return false;
			return true;
		}

		public bool HasChanges()
		{
			foreach (ParameterProxy proxy in parameters)
				if (proxy.HasChanges)
					return true;
			return false;
		}

		public void AcceptChanges()
		{
			foreach (ParameterProxy proxy in parameters)
				proxy.Accept();
			OnStateChanged();
		}

		internal void OnDelivered()
		{
			if (ParameterChanged != null)
				ParameterChanged(this, new ParameterChangeEventArgs());
			OnStateChanged();
		}

		internal void OnStateChanged()
		{
			if (StateChanged != null)
				StateChanged(this, EventArgs.Empty);
		}
	}
}
