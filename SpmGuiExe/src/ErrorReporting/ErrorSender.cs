/*
 * Sends an error report to a fixed HTTP endpoint with every field carried as a request header, or
 * writes it to a local file. SendReport passes each value through Encode so that header values
 * hold no raw line breaks or other control characters. It returns the server's reply text, or a
 * fixed failure message if any step of the exchange throws. SaveReport writes the message's string
 * form and makes no network call.
 */
using System;
using System.Net;
using System.IO;
using System.Text;

namespace ErrorReporting {
	class ErrorSender {
		readonly Uri ReportReceiverUrl = new Uri("http://www.reports.example/ErrorReporting/Receiver.aspx");

		private string Encode(string input) {
			// Spaces don't work for some reason, have to manually convert to an alternate method
			input = input.Trim();
			// "#" is escaped to "#A" before the line-break substitutions so that a literal "#n" or
			// "#r" already in the text stays distinct from an encoded newline; doing it afterwards
			// would also rewrite the markers just added.
			input = input.Replace("#", "#A");
			input = input.Replace("\n", "#n");
			input = input.Replace("\r", "#r");
			string output = string.Empty;
			// Prevent all control chars from going and killing the various streaming apps
			for(int i = 0;i < input.Length;i++) {
				if(char.IsControl(input[i])) {
					output += @"\u" + ((byte)input[i]).ToString("X");
				} else {
					output += input[i];
				}
			} // End for

			return output;

		}

		public ErrorSender() {
		}


		public string SendReport(ErrorMessage message) {
			string encodedValue;
			string reply;

			try {
				HttpWebRequest request = (HttpWebRequest) WebRequest.Create(ReportReceiverUrl);
				request.Credentials = CredentialCache.DefaultCredentials;

				// All of the file will be passed through as headers
				// Need to remove any non-printing chars

				encodedValue = Encode(ErrorMessage.WindowsVersion);
				request.Headers.Add("OSVersion", encodedValue);

				encodedValue = Encode(ErrorMessage.NetVersion);
				request.Headers.Add("NETVersion", encodedValue);

				encodedValue = Encode(ErrorMessage.AppName);
				request.Headers.Add("AppName", encodedValue);

				encodedValue = Encode(message.ErrorText);
				request.Headers.Add("ErrorMessage", encodedValue);

				encodedValue = Encode(message.ErrorTrace);
				request.Headers.Add("ErrorTrace", encodedValue);

				encodedValue = Encode(ErrorMessage.PackageID.ToString());
				request.Headers.Add("Package", encodedValue);

				// Optional user-supplied fields are added only when non-empty, so an absent header
				// means no value was given.
				if(message.UserName!=null && message.UserName.Length>0) {
					encodedValue = Encode(message.UserName);
					request.Headers.Add("UserName", encodedValue);
				}

				if(message.UserEmail!=null && message.UserEmail.Length>0) {
					encodedValue = Encode(message.UserEmail);
					request.Headers.Add("UserEmail", encodedValue);
				}

				if(message.UserComment!=null && message.UserComment.Length>0) {
					encodedValue = Encode(message.UserComment);
					request.Headers.Add("UserComment", encodedValue);
				}

				if(message.Script!=null && message.Script.Length>0) {
					encodedValue = Encode(message.Script);
					request.Headers.Add("Script", encodedValue);
				}

				if(message.ObjDefinition!=null && message.ObjDefinition.Length>0) {
					encodedValue = Encode(message.ObjDefinition);
					request.Headers.Add("ObjDefinition", encodedValue);
				}

				// Response
				WebResponse response;
				Stream webStream;
				StreamReader reader;
				response = request.GetResponse();
				webStream = response.GetResponseStream();
				reader = new StreamReader(webStream, Encoding.ASCII);
				reply = reader.ReadToEnd();
				reader.Close();
				response.Close();

			} catch {
				// Any failure, from building headers to reading the reply, is caught and reported
				// through the return value instead of being thrown.
				reply = "Report sending was failed.";
			}

			return reply;
		}

		public void SaveReport(string filename, ErrorMessage message) {
			// Overwrites any existing file and writes the text as UTF-16.
			using(StreamWriter sw = new StreamWriter(filename, false, Encoding.Unicode)) {
				sw.WriteLine(message.ToString());
			}
		}

	}
}
