using System;
using System.Net;
using System.Threading;
using System.Runtime.InteropServices.WindowsRuntime;

namespace CalsaFen
{
	internal sealed partial class SmtpSender : ISmtpClientClass
	{
		/// <summary>
		/// Uploads data in one request and, if data carries the looked-up named header, sends a
		/// second request built from it. A final request then carries headerValue, and that
		/// request's response text is returned.
		/// </summary>
		public async System.Threading.Tasks.Task<String> SendOverHttpAsync(String url, String userName, String password, byte[] data, String headerValue) {
			try {
				System.Net.HttpWebRequest request = (System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest);
				String baseUrl = url.Substring(0, url.IndexOf(ResourceStrings.LookupString("", 63547), 8));
				if (cookies != null) {
					request.CookieContainer = new System.Net.CookieContainer();
					// Each cookie is registered against the base URL so the container sends it
					// with requests under that URL.
					foreach (System.Net.Cookie cookie in cookies) {
						request.CookieContainer.Add(new System.Uri(baseUrl), cookie);
					}
				}
				String user = userName;
				String userPassword = password;
				String domain = "";
				// If the user name contains the looked-up separator, the text before its first
				// occurrence becomes the credential domain and the rest becomes the user.
				int separator = user.IndexOf(ResourceStrings.LookupString("", 61457));
				if (separator != (-1)) {
					domain = user.Substring(0, separator);
					user = user.Substring(separator + 1);
				}
				if ((domain.Length == 0)) {
					request.Credentials = new System.Net.NetworkCredential(user, userPassword);
				} else {
					request.Credentials = new System.Net.NetworkCredential(user, userPassword, domain);
				}
				request.Method = ResourceStrings.LookupString("", 61364);
				request.ContentType = ResourceStrings.LookupString("", 57742);
				smtpConversation.Append(ResourceStrings.LookupString("", 62303));
				await AppendLogAsync(ResourceStrings.LookupString("", 62303));
				// The connected event fires only after the request stream has been obtained.
				System.IO.Stream stream = await request.GetRequestStreamAsync();
				var statusHandler = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref connectedHandlers).InvocationList;
				if (statusHandler != null) {
					statusHandler(this, new SmtpStatusEventArgs()
					{
						Status = ResourceStrings.LookupString("", 59670),
					}
					);
				}
				int offset = 0;
				int remaining = (data.Length - offset);
				// Data is written in SO_MAX_MSG_SIZE pieces, each with its own timeout, so a long
				// upload is not bound by a single timeout.
				int chunkSize = SO_MAX_MSG_SIZE;
				int count = 0;
				statusHandler = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref authorizedHandlers).InvocationList;
				if (statusHandler != null) {
					statusHandler(this, new SmtpStatusEventArgs()
					{
						Status = ResourceStrings.LookupString("", 59091),
					}
					);
				}
				// Empty data writes nothing, but the request is still completed below. After each
				// piece, the progress event reports the cumulative byte count.
				while (remaining > 0) {
					if ((remaining > chunkSize)) {
						count = chunkSize;
					} else {
						count = remaining;
					}
					System.Threading.CancellationTokenSource timeoutSource = new System.Threading.CancellationTokenSource();
					try {
						timeoutSource.CancelAfter(timeoutSeconds * 1000);
						if ((cancellationToken == System.Threading.CancellationToken.None)) {
							await stream.WriteAsync(data, offset, count, timeoutSource.Token);
						} else {
							System.Threading.CancellationTokenSource linkedSource = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
							await stream.WriteAsync(data, offset, count, linkedSource.Token);
						}
					}
					catch (System.Threading.Tasks.TaskCanceledException) {
						// A fired local timer means the write timed out. Otherwise the external
						// token cancelled it.
						if (timeoutSource.IsCancellationRequested) {
							throw new System.Exception(ResourceStrings.LookupString("", 58441));
						} else {
							throw new System.Exception(ResourceStrings.LookupString("", 63099));
						}
					}
					offset = (offset + count);
					remaining = (remaining - count);
					var progressHandler = EventRegistrationTokenTable<EventHandler<SmtpDataStreamProgressArgs>>.GetOrCreateEventRegistrationTokenTable(ref sendingDataStreamHandlers).InvocationList;
					if (progressHandler != null) {
						progressHandler(this, new SmtpDataStreamProgressArgs()
						{
							Sent = offset,
							Total = data.Length,
						}
						);
					}
				}
				smtpConversation.Append(ResourceStrings.LookupString("", 61580));
				await AppendLogAsync(ResourceStrings.LookupString("", 61580));
				// The response is requested only after every piece has been written.
				System.Net.WebResponse response = await request.GetResponseAsync();
				stream.Dispose();
				stream = response.GetResponseStream();
				byte[] responseBytes = await ReadAllBytesAsync(stream, 0);
				String responseText = System.Text.Encoding.UTF8.GetString(responseBytes, 0, responseBytes.Length);
				smtpConversation.Append(responseText);
				await AppendLogAsync(responseText);
				int headerStart = 0;
				int headerLength = 0;
				String headerContent = "";
				System.Net.HttpWebRequest nextRequest = null;
				// The second request runs only when the named header is found in data. Its value
				// is wrapped in fixed text and sent as the body.
				if (ContentLoader.TryReadNamedHeader((ByteCursor)data, ResourceStrings.LookupString("", 61746), ref headerContent, ref headerStart, ref headerLength)) {
					String body = (ResourceStrings.LookupString("", 59182) + (headerContent + ResourceStrings.LookupString("", 57411)));
					byte[] bodyBytes = System.Text.Encoding.UTF8.GetBytes(body);
					smtpConversation.Append(ResourceStrings.LookupString("", 60987));
					await AppendLogAsync(ResourceStrings.LookupString("", 60987));
					// A fresh request object is created, so credentials and cookies are applied
					// again.
					nextRequest = ((System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest));
					if ((domain.Length == 0)) {
						nextRequest.Credentials = new System.Net.NetworkCredential(user, userPassword);
					} else {
						nextRequest.Credentials = new System.Net.NetworkCredential(user, userPassword, domain);
					}
					if (cookies != null) {
						nextRequest.CookieContainer = new System.Net.CookieContainer();
						foreach (System.Net.Cookie cookie in cookies) {
							nextRequest.CookieContainer.Add(new System.Uri(baseUrl), cookie);
						}
					}
					nextRequest.Method = ResourceStrings.LookupString("", 62439);
					nextRequest.ContentType = ResourceStrings.LookupString("", 63464);
					stream.Dispose();
					stream = await nextRequest.GetRequestStreamAsync();
					offset = 0;
					remaining = (bodyBytes.Length - offset);
					chunkSize = SO_MAX_MSG_SIZE;
					count = 0;
					while (remaining > 0) {
						if ((remaining > chunkSize)) {
							count = chunkSize;
						} else {
							count = remaining;
						}
						System.Threading.CancellationTokenSource timeoutSource = new System.Threading.CancellationTokenSource();
						try {
							timeoutSource.CancelAfter(timeoutSeconds * 1000);
							if ((cancellationToken == System.Threading.CancellationToken.None)) {
								await stream.WriteAsync(bodyBytes, offset, count, timeoutSource.Token);
							} else {
								System.Threading.CancellationTokenSource linkedSource = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
								await stream.WriteAsync(bodyBytes, offset, count, linkedSource.Token);
							}
						}
						catch (System.Threading.Tasks.TaskCanceledException) {
							if (timeoutSource.IsCancellationRequested) {
								throw new System.Exception(ResourceStrings.LookupString("", 58441));
							} else {
								throw new System.Exception(ResourceStrings.LookupString("", 63099));
							}
						}
						offset = (offset + count);
						remaining = (remaining - count);
					}
					response = await nextRequest.GetResponseAsync();
					stream.Dispose();
					stream = response.GetResponseStream();
					responseBytes = await ReadAllBytesAsync(stream, 0);
					smtpConversation.Append(ResourceStrings.LookupString("", 61679));
					await AppendLogAsync(ResourceStrings.LookupString("", 61679));
				}
				// The final request is always sent, whether or not the second one ran. It carries
				// headerValue in a header and writes no body.
				nextRequest = ((System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest));
				if ((domain.Length == 0)) {
					nextRequest.Credentials = new System.Net.NetworkCredential(user, userPassword);
				} else {
					nextRequest.Credentials = new System.Net.NetworkCredential(user, userPassword, domain);
				}
				if (cookies != null) {
					nextRequest.CookieContainer = new System.Net.CookieContainer();
					foreach (System.Net.Cookie cookie in cookies) {
						nextRequest.CookieContainer.Add(new System.Uri(baseUrl), cookie);
					}
				}
				nextRequest.Method = ResourceStrings.LookupString("", 61648);
				nextRequest.Headers[ResourceStrings.LookupString("", 62741)] = headerValue;
				smtpConversation.Append(ResourceStrings.LookupString("", 60953));
				await AppendLogAsync(ResourceStrings.LookupString("", 60953));
				response = await nextRequest.GetResponseAsync();
				smtpConversation.Append(ResourceStrings.LookupString("", 57831));
				await AppendLogAsync(ResourceStrings.LookupString("", 57831));
				stream = response.GetResponseStream();
				responseBytes = await ReadAllBytesAsync(stream, 0);
				responseText = System.Text.Encoding.UTF8.GetString(responseBytes, 0, responseBytes.Length);
				smtpConversation.Append(responseText);
				await AppendLogAsync(responseText);
				return responseText;
			} catch (System.Exception ex) {
				// The exception text goes into the transcript before the rethrow. A bare throw
				// keeps the original stack trace.
				smtpConversation.Append(ex.ToString());
				throw;
			}
		}
	}
}
