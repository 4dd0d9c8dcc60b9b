// Stand-in for the sensor I/O system's parameter server, the server application that commands the
// devices, which is not rebuilt here. IParameterServer holds only what the parameter proxies need;
// MemoryParameterServer keeps the values in memory by path, answers reads, notifies the subscribers
// of a path on each write and prints each write as "[source] path=value". It does not carry out
// the Execute_* commands.
using System;
using System.Collections.Generic;

namespace Lornevia.CommonAndInterfaces.Interop.Parameter2
{
	public interface IParameterServer
	{
		/// <summary>The value at path, or null where the server holds none.</summary>
		object Read(string dataSource, string path);
		void Write(string dataSource, string path, object value);
		void Subscribe(string dataSource, string path, Action changed);
		void Unsubscribe(string dataSource, string path, Action changed);
	}
}

namespace Lornevia.CommonAndInterfaces.Utility.Parameter
{
	using Lornevia.CommonAndInterfaces.Interop.Parameter2;

	public class MemoryParameterServer : IParameterServer
	{
		private Dictionary<string, object> values = new Dictionary<string, object>();
		private Dictionary<string, List<Action>> subscribers = new Dictionary<string, List<Action>>();

		/// <summary>Loads "path=value" lines, split at the first '='; lines without one are skipped.</summary>
		public MemoryParameterServer(IEnumerable<string> lines)
		{
			foreach (string line in lines)
			{
				int split = line.IndexOf('=');
				if (split > 0)
					values[line.Substring(0, split)] = line.Substring(split + 1);
			}
		}

		public object Read(string dataSource, string path)
		{
			lock (values)
			{
				object value;
				return values.TryGetValue(path, out value) ? value : null;
			}
		}

		public void Write(string dataSource, string path, object value)
		{
			List<Action> notify;
			lock (values)
			{
				values[path] = value;
				Console.WriteLine("[" + dataSource + "] " + path + "=" + value);
				notify = subscribers.ContainsKey(path) ? new List<Action>(subscribers[path]) : new List<Action>();
			}
			foreach (Action changed in notify)
				changed();
		}

		public void Subscribe(string dataSource, string path, Action changed)
		{
			lock (values)
			{
				if (!subscribers.ContainsKey(path))
					subscribers[path] = new List<Action>();
				subscribers[path].Add(changed);
			}
		}

		public void Unsubscribe(string dataSource, string path, Action changed)
		{
			lock (values)
			{
				if (subscribers.ContainsKey(path))
					subscribers[path].Remove(changed);
			}
		}
	}
}
