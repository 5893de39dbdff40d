using System;
using System.Collections.Generic;
using System.Xml;

namespace SpmGuiExe.Activation
{
	/// <summary>
	/// Reply of the activation service, read from XML of the form
	/// &lt;ActivationResult&gt;&lt;LicenseCount&gt;n&lt;/LicenseCount&gt;&lt;Activated&gt;true|false&lt;/Activated&gt;
	/// &lt;KeyFile&gt;base64 of key.lic&lt;/KeyFile&gt;&lt;RegisteredServers&gt;&lt;Server&gt;name&lt;/Server&gt;…&lt;/RegisteredServers&gt;&lt;/ActivationResult&gt;.
	/// A missing element reads as 0, false, no bytes or no servers, i.e. as a refusal.
	/// </summary>
	internal class ActivationResult
	{
		public int LicenseCount { get; private set; }
		public bool Activated { get; private set; }
		/// <summary>
		/// The key.lic file as it is written to disk (1024 bytes when activated).
		/// </summary>
		public byte[] KeyFile { get; private set; }
		public List<string> RegisteredServers { get; private set; }

		private ActivationResult()
		{
			KeyFile = new byte[0];
			RegisteredServers = new List<string>();
		}

		public static ActivationResult FromXml(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			XmlElement root = doc.DocumentElement;

			ActivationResult result = new ActivationResult();
			XmlNode node = root.SelectSingleNode("LicenseCount");
			if (node != null)
				result.LicenseCount = XmlConvert.ToInt32(node.InnerText.Trim());
			node = root.SelectSingleNode("Activated");
			if (node != null)
				result.Activated = XmlConvert.ToBoolean(node.InnerText.Trim().ToLowerInvariant());
			node = root.SelectSingleNode("KeyFile");
			if (node != null)
				result.KeyFile = Convert.FromBase64String(node.InnerText.Trim());
			foreach (XmlNode server in root.SelectNodes("RegisteredServers/Server"))
				result.RegisteredServers.Add(server.InnerText.Trim());
			return result;
		}
	}
}
