using System;
using Microsoft.Win32;
using System.Net;
using System.IO;
using System.Text;

namespace SpmGuiExe
{
	/// <summary>
	/// Opens the vendor's web pages in the browser and sends registration requests; one shared
	/// instance.
	/// </summary>
	internal class UrlController
	{
		public static readonly UrlController Inst = new UrlController();

		private readonly string SiteRoot;
		private readonly string GoPage;

		private readonly string ID_BUY;
		private readonly string ID_BUY_EXPIRED;
		private readonly string ID_VISIT_SITE;
		private readonly string ID_SUPPORT;

		private UrlController()
		{
			const int ST = 100;

			// Page ids are sent as numbers after go.aspx?id=, so 101 opens go.aspx?id=101.
			this.ID_VISIT_SITE = (ST + 1).ToString();
			this.ID_SUPPORT = (ST + 2).ToString();

			this.ID_BUY = (ST + 4).ToString();
			this.ID_BUY_EXPIRED = (ST + 5).ToString();
			
			this.SiteRoot = "https://www.vendor.example/";
			this.GoPage = this.SiteRoot + "go.aspx?id=";
		}

		[System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint="ShellExecute")]
		private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd); 

		/// <summary>
		/// The browser path is looked up once and cached for later calls.
		/// </summary>
		private static string browser;
		private static void GoToWeb(string url) {
			// try to get the default browser from the registry
			// http\shell\open\command
			if (browser == null) {
				RegistryKey hkey = Registry.ClassesRoot.OpenSubKey("http\\shell\\open\\command");
				// The default value of the key gives the browser command line, possibly quoted and
				// with arguments; a missing key leaves it empty.
				browser = string.Empty;
				if (hkey != null) {
					browser = (string)hkey.GetValue(string.Empty, string.Empty);
					hkey.Close();
				}
				browser = browser.Trim(new char[]{'"'}).ToLower();

				// Only the text up to and including ".exe" is kept, removing arguments such as
				// "%1".
				int nameAt = browser.IndexOf(".exe");
				if (nameAt < 0) {
					// fault back: just give the url as the parameter; the next call looks the
					// browser up again
					browser = null;
					System.Diagnostics.Process.Start(url);
					return;
				}

				// cut off everything that comes after the executable file name
				browser = browser.Substring(0, nameAt + 4);
			}

			// now we know the browser, which we will open manually
			ShellExecute(IntPtr.Zero, "open", browser, url, "", 1);
		}

		public void BuyNow(bool expired) {
			if (expired)
				UrlController.GoToWeb(this.GoPage + this.ID_BUY_EXPIRED);
			else
				UrlController.GoToWeb(this.GoPage + this.ID_BUY);
		}

		public void VisitWebSite() {
			UrlController.GoToWeb(this.GoPage + this.ID_VISIT_SITE);
		}

		public void AskQuestion() {
			UrlController.GoToWeb(this.GoPage + this.ID_SUPPORT);
		}

		#region Telrotia System bindings

		/// <summary>
		/// Returns the server's reply as text; the values go in request headers rather than the
		/// URL.
		/// </summary>
		public string ActivateFor(string id, string code, string servers, bool force) {
			string url = this.SiteRoot + "TelrotiaService/Register.aspx";

			return this.ExecuteRequest(url, 
				new string[]{"id", "code", "servers", "force"}, 
				new string[]{id, code, servers, force ? "1" : "0"});
		}

		private string ExecuteRequest(string url, string[] parameterNames, string[] parameterValues) {
			HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create(url);
			httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
			
			for (int i = 0; i < parameterNames.Length; i++)
				httpWebRequest.Headers.Add(parameterNames[i], parameterValues[i]);

			// GetResponse throws on network errors and HTTP error status codes; the caller has to
			// handle those.
			HttpWebResponse httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse();
			Stream responseStream = httpWebResponse.GetResponseStream();			
			StreamReader streamReader = new StreamReader(responseStream, System.Text.Encoding.ASCII);

			return streamReader.ReadToEnd();
		}

		#endregion
	}
}
