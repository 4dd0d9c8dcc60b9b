// Stand-in for the IPv4 address editor of the maker's shared library Lornevia.CommonAndInterfaces,
// which can't be had here: one text box. Only the members that LanPortSetupForm calls.
using System;
using System.Net;
using System.Windows.Forms;

namespace Lornevia.CommonAndInterfaces.Utility
{
	public class IpAddressUserControl : UserControl
	{
		public delegate void AddressChangedEventHandler(object sender, EventArgs args);

		/// <summary>Raised when the user has edited the text into a whole IPv4 address.</summary>
		public event AddressChangedEventHandler AddressChanged;

		private TextBox textBoxAddress = new TextBox();
		private string address = "0.0.0.0";
		private bool showing;

		public IpAddressUserControl()
		{
			textBoxAddress.Name = "textBoxAddress";
			textBoxAddress.Dock = DockStyle.Fill;
			textBoxAddress.Text = address;
			textBoxAddress.TextChanged += delegate
			{
				if (showing || !IsIPv4(textBoxAddress.Text))
					return;
				address = textBoxAddress.Text;
				if (AddressChanged != null)
					AddressChanged(this, EventArgs.Empty);
			};
			Controls.Add(textBoxAddress);
		}

		/// <summary>Setting an address that is not a dotted IPv4 address throws FormatException.</summary>
		public string IpAddress
		{
			get { return address; }
			set
			{
				if (!IsIPv4(value))
					throw new FormatException("Not an IPv4 address: " + value);
				address = value;
				showing = true;
				textBoxAddress.Text = value;
				showing = false;
			}
		}

		private static bool IsIPv4(string text)
		{
			IPAddress parsed;
			return text != null && text.Split('.').Length == 4 && IPAddress.TryParse(text, out parsed);
		}
	}
}
