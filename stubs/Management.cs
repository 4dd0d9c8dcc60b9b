// Stand-in for the Windows Management Instrumentation classes of System.Management, which do not
// run here (Mono throws NotImplementedException). Only what SerialPortEnumerator and
// SerialPortSearchForm call. The instances come from the text file named by
// StandInSettings.DevicesFile, one a line: the class name, then Property=Value fields, all
// separated by '|'. With no file there are no instances.
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Instrumentation;

namespace System.Management.Instrumentation
{
	public static class StandInSettings
	{
		/// <summary>The devices file that the WMI stand-in reads; null for none.</summary>
		public static string DevicesFile;
	}
}

namespace System.Management
{
	public class ManagementObject
	{
		private Dictionary<string, object> properties = new Dictionary<string, object>();

		internal ManagementObject(IEnumerable<string> fields)
		{
			foreach (string field in fields)
			{
				int split = field.IndexOf('=');
				if (split > 0)
					properties[field.Substring(0, split)] = field.Substring(split + 1);
			}
		}

		/// <summary>The property's value, or null where the instance lacks it.</summary>
		public object this[string propertyName]
		{
			get
			{
				object value;
				return properties.TryGetValue(propertyName, out value) ? value : null;
			}
		}
	}

	public class ManagementClass
	{
		private string className;

		public ManagementClass(string className)
		{
			this.className = className;
		}

		public ManagementObject[] GetInstances()
		{
			List<ManagementObject> instances = new List<ManagementObject>();
			string file = StandInSettings.DevicesFile;
			if (file == null || !File.Exists(file))
				return instances.ToArray();
			foreach (string line in File.ReadAllLines(file))
			{
				string[] fields = line.Split('|');
				if (fields[0].Trim() == className)
					instances.Add(new ManagementObject(fields));
			}
			return instances.ToArray();
		}
	}
}
