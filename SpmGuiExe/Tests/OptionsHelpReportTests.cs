/*
 * Four tests that need no database server: reading activation reply XML, the options dialog
 * writing back only on OK, opening a help topic through an external viewer found on PATH, and
 * sending an error report through an HTTP proxy and showing the reply. Each test that changes
 * process-wide state, such as the options instance, PATH and an environment variable, or the
 * default web proxy, restores it in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ErrorReporting;
using SpmEngine;
using SpmGuiExe;
using SpmGuiExe.Activation;
using Xunit;

namespace SpmGuiExe.Tests
{
	public class OptionsHelpReportTests
	{
		static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		[Fact]
		public void ActivationReplyThatRefusesIsRead()
		{
			// A reply with zero licenses and Activated false should parse into those values.
			var invalid = ActivationResult.FromXml("<ActivationResult><LicenseCount>0</LicenseCount><Activated>false</Activated></ActivationResult>");
			Assert.Equal(0, invalid.LicenseCount);
			Assert.False(invalid.Activated);

			var taken = ActivationResult.FromXml(
				"<ActivationResult><LicenseCount>1</LicenseCount><Activated>false</Activated>" +
				"<RegisteredServers><Server>OTHER-SRV</Server></RegisteredServers></ActivationResult>");
			Assert.Equal(1, taken.LicenseCount);
			Assert.False(taken.Activated);
			// The reply has no key file element, so KeyFile is expected to be empty.
			Assert.Empty(taken.KeyFile);
			Assert.Equal(new[] { "OTHER-SRV" }, taken.RegisteredServers);
		}

		[Fact]
		public void OptionsFormWritesFieldsOnOkOnly()
		{
			var o = EnvOptions.Inst;
			int login = o.LoginTimeout, query = o.QueryTimeout;
			bool pseudo = o.PseudoRight;
			try
			{
				// Both passes make the same edits: the Cancel pass must leave 15, 0 and false, and
				// the OK pass must store 40, 120 and true.
				foreach (bool ok in new[] { false, true })
				{
					// Reset on every pass so the OK pass does not start from values the Cancel
					// pass left behind.
					o.LoginTimeout = 15; o.QueryTimeout = 0; o.PseudoRight = false;
					using (var frm = new OptionsForm(o))
					{
						frm.Show();
						Assert.Equal(15m, Find<NumericUpDown>(frm, "numericLoginTimeout").Value);
						Find<NumericUpDown>(frm, "numericLoginTimeout").Value = 40;
						Find<NumericUpDown>(frm, "numericQueryTimeout").Value = 120;
						Find<CheckBox>(frm, "checkPseudoRight").Checked = true;
						Find<Button>(frm, ok ? "buttonOK" : "buttonCancel").PerformClick();
					}
					Assert.Equal(ok ? 40 : 15, o.LoginTimeout);
					Assert.Equal(ok ? 120 : 0, o.QueryTimeout);
					Assert.Equal(ok, o.PseudoRight);
				}
			}
			finally
			{
				o.LoginTimeout = login; o.QueryTimeout = query; o.PseudoRight = pseudo;
			}
		}

		[Fact]
		public void HelpTopicOpensInTheViewerWithTheHelpFileBesideTheProgram()
		{
			string dir = Path.Combine(Path.GetTempPath(), "hh-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// The viewer directory is resolved relative to the test assembly and put first on
			// PATH, so a program of the viewer's name there is found before any other.
			string viewer = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(OptionsHelpReportTests).Assembly.Location), "../../../../../stubs/HelpViewer"));
			string path = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", viewer + Path.PathSeparator + path);
			// The viewer is expected to log its argument to hh.log in this directory.
			Environment.SetEnvironmentVariable("STUB_LOG_DIR", dir);
			try
			{
				CommonUI.HelpInvoker.Inst.ShowHelpTopic("ObjectActions/Split.htm");
				string log = Path.Combine(dir, "hh.log");
				var watch = Stopwatch.StartNew();
				// Waits up to 30 seconds for the log to exist and end with a newline, meaning it
				// has been written fully.
				while (!(File.Exists(log) && File.ReadAllText(log).EndsWith("\n")) && watch.Elapsed.TotalSeconds < 30)
					Thread.Sleep(20);
				// The argument names spmHelp.chm in the program's startup folder, then :: and the
				// topic path.
				Assert.Equal("mk:@MSITStore:" + Application.StartupPath + "/spmHelp.chm::/ObjectActions/Split.htm\n", File.ReadAllText(log));
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
				Environment.SetEnvironmentVariable("STUB_LOG_DIR", null);
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void SendingFormSendsReportAndShowsReply()
		{
			// The receiver's URL stays as it is: the request reaches this listener as a proxy.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			string request = null;
			// Accepts one connection and reads until the blank line that ends the headers. It
			// keeps the request text and answers with the 8-byte body Received, matching
			// Content-Length 8.
			var server = new Thread(() =>
			{
				using (var client = listener.AcceptTcpClient())
				{
					var stream = client.GetStream();
					var buf = new byte[65536];
					var text = new StringBuilder();
					while (!text.ToString().Contains("\r\n\r\n"))
						text.Append(Encoding.ASCII.GetString(buf, 0, stream.Read(buf, 0, buf.Length)));
					request = text.ToString();
					var reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 8\r\nConnection: close\r\n\r\nReceived");
					stream.Write(reply, 0, reply.Length);
				}
			});
			// A background thread does not keep the process alive if no request ever arrives.
			server.IsBackground = true;
			server.Start();
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			// Every request sent through the default proxy now goes to the listener's port on
			// loopback.
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
			try
			{
				var message = new ErrorMessage(new ArgumentException("Throw Test Exception"));
				message.UserComment = "first line\nsecond";
				using (var frm = new SendingForm(new ErrorSender(), message))
				{
					frm.Show();
					var reply = Find<TextBox>(frm, "textReply");
					var watch = Stopwatch.StartNew();
					// Pumps messages until the reply box fills, for at most 30 seconds.
					while (reply.Text.Length == 0 && watch.Elapsed.TotalSeconds < 30)
					{
						Application.DoEvents();
						Thread.Sleep(20);
					}
					Assert.Equal("Received", reply.Text);
				}
				Assert.Contains("GET http://www.reports.example/ErrorReporting/Receiver.aspx", request);
				// The newline in the user comment is expected as #n in the request.
				Assert.Contains("UserComment: first line#nsecond", request);
			}
			finally
			{
				WebRequest.DefaultWebProxy = proxy;
				listener.Stop();
			}
		}
	}
}
