/*
 * Uploads a raw MIME message to a WebDAV server and then files it into a mailbox, using HTTP
 * requests in sequence. A PUT stores the bytes at the item URL, an optional PROPPATCH copies the
 * message's Bcc header into a property, and a MOVE relocates the item to the mailbox URL. Each
 * step builds a fresh request carrying the same split credentials and the instance's cookies.
 * Progress goes to the shared conversation transcript and the async log, and status and progress
 * events are raised along the way. The text of the final MOVE reply is returned.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.InteropServices.WindowsRuntime;

namespace CalsaFen
{
	/// <summary>
	/// SmtpClient2 class implements the basic message sending methods
	/// </summary>
	sealed partial class SmtpClient2 : ISmtpClientClass
	{
		/// <summary>
		/// Stores data at itemUrl with PUT, sets Bcc with PROPPATCH when the message has a Bcc
		/// header, then MOVEs the item to mailbox. Each request gets the same credentials and
		/// cookies, and the MOVE reply text is returned.
		/// </summary>
		private async Task<string> uploadMail(string itemUrl, string user, string pwd, byte[] data, string mailbox)
		{
			try
			{
				HttpWebRequest request = WebRequest.Create(itemUrl) as HttpWebRequest;
				string host = itemUrl.Substring(0, itemUrl.IndexOf("/", 8));

                // Cookies are copied into a new container and scoped to the host, because the
                // container needs a Uri for each cookie; when the field is null the request gets
                // no container.
                if (this.cookies != null)
                {
                    request.CookieContainer = new CookieContainer();

                    foreach (Cookie cookie in this.cookies)
                    {
                        request.CookieContainer.Add(new Uri(host), cookie);
                    }
                }

				string strUser;
				string domain = "";

				strUser = user;

				int idx = strUser.IndexOf("\\");
				if (idx != -1)
				{
					domain = strUser.Substring(0, idx);
					strUser = strUser.Substring(idx + 1);
				}

				if (domain.Length == 0)
					request.Credentials = new NetworkCredential(strUser, pwd);
				else
					request.Credentials = new NetworkCredential(strUser, pwd, domain);

				request.Method = "PUT";
				request.ContentType = "message/rfc822";

				// Each milestone is written both to the in-memory transcript and to the async log,
				// and the same pairing holds for every step below.
				smtpConversation.Append("Ready to PUT data" + Environment.NewLine);
				await AppendLogAsync("Ready to PUT data" + Environment.NewLine);

				Stream stream = await request.GetRequestStreamAsync();

				// Connected is raised once the request stream is open, and Authorized follows
				// immediately, before any body bytes are written.
				EventHandler<SmtpStatusEventArgs> statusHandlers = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref _Connected).InvocationList;
				if (statusHandlers != null)
				{
					statusHandlers(this, new SmtpStatusEventArgs { Status = "Connected" });
				}

				int totalSent = 0;
				int remain = data.Length - totalSent;

				int maxBytes = SO_MAX_MSG_SIZE;
				int sendBytes = 0;

				statusHandlers = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref _Authorized).InvocationList;
				if (statusHandlers != null)
				{
					statusHandlers(this, new SmtpStatusEventArgs { Status = "Authorized" });
				}

				// The body is written in chunks of at most SO_MAX_MSG_SIZE bytes; for example, 10
				// bytes with a limit of 4 go out as 4, 4 and 2, and totalSent ends at 10. Empty
				// data skips the loop entirely.
				while (remain > 0)
				{
					if (remain > maxBytes)
						sendBytes = maxBytes;
					else
						sendBytes = remain;

                    // A new timeout source is made for each chunk, so the limit of timeout seconds
                    // (times 1000 for milliseconds) applies per write, not to the whole upload.
                    CancellationTokenSource timeoutSource = new CancellationTokenSource();

					try
					{
                        timeoutSource.CancelAfter(timeout * 1000);

                        // The caller's token is linked in only when one was supplied, so either
                        // the timeout or the caller can cancel the write.
                        if (cancellationToken == CancellationToken.None)
                        {    
                            await stream.WriteAsync(data, totalSent, sendBytes, timeoutSource.Token);
                        }
                        else
                        {               
                            CancellationTokenSource linkToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
                            await stream.WriteAsync(data, totalSent, sendBytes, linkToken.Token);
                        }
                    }
                    catch (TaskCanceledException)
					{
                        // Checking the timeout source tells a timeout apart from a caller
                        // cancellation, and each case is rethrown with its own message.
                        if(timeoutSource.IsCancellationRequested)
                            throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                        else
                            throw new Exception("Operation was cancelled!");
                    }

					totalSent += sendBytes;
					remain = remain - sendBytes;

					// The progress event reports the running byte count against the full message
					// length after every chunk.
					EventHandler<SmtpDataStreamEventArgs> progressHandlers = EventRegistrationTokenTable<EventHandler<SmtpDataStreamEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref _SendingDataStream).InvocationList;
					if (progressHandlers != null)
					{
						progressHandlers(this, new SmtpDataStreamEventArgs { Sent = totalSent, Total = data.Length });
					}
				}

				smtpConversation.Append("End to PUT data" + Environment.NewLine);
				await AppendLogAsync("End to PUT data" + Environment.NewLine);
				 
				// Fetching the response completes the PUT; the reply body is read in full and
				// logged as UTF-8 text.
				WebResponse response = await request.GetResponseAsync();
	
				stream.Dispose();
				stream = response.GetResponseStream();
				byte[] buffer = await ReadStreamAsync(stream, 0);
				string responseText = System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length);
					
				smtpConversation.Append(responseText);
				await AppendLogAsync(responseText);

				// Add Bcc
				int bccStart = 0;
				int bccEnd = 0;
				string strBcc = "";
				HttpWebRequest davRequest = null;
				// ParseNamedHeader looks for a Bcc header in the raw message bytes and, when
				// found, fills strBcc; without one the PROPPATCH step is skipped entirely.
				if (MimeHelper.ParseNamedHeader((ByteCursor)data, "Bcc", ref strBcc, ref bccStart, ref bccEnd))
				{
					// Add Bcc
					string strPropUpdate = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
						"<d:propertyupdate xmlns:d=\"DAV:\" xmlns:header=\"urn:schemas:mailheader:\" >" +
						"<d:set><d:prop><header:bcc>" +
						strBcc.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") +
						"</header:bcc></d:prop></d:set></d:propertyupdate>";

					// The XML above escapes &, < and > in the Bcc value so the document stays
					// well-formed, with & replaced first so the entities added later are not
					// escaped again.
					byte[] propData = Encoding.UTF8.GetBytes(strPropUpdate);

					smtpConversation.Append("Add Bcc" + Environment.NewLine);
					await AppendLogAsync("Add Bcc" + Environment.NewLine);

					// A new HttpWebRequest is needed for each WebDAV method, so credentials and
					// cookies are applied again exactly as for the PUT.
					davRequest = WebRequest.Create(itemUrl) as HttpWebRequest;

					if (domain.Length == 0)
						davRequest.Credentials = new NetworkCredential(strUser, pwd);
					else
						davRequest.Credentials = new NetworkCredential(strUser, pwd, domain);

                    if (this.cookies != null)
                    {
                        davRequest.CookieContainer = new CookieContainer();

                        foreach (Cookie cookie in this.cookies)
                        {
                            davRequest.CookieContainer.Add(new Uri(host), cookie);
                        }
                    }
  
					davRequest.Method = "PROPPATCH";
					davRequest.ContentType = "text/xml";

					// The PUT reply stream is released before the PROPPATCH body stream is opened
					// in the same variable.
					stream.Dispose();
					stream = await davRequest.GetRequestStreamAsync();
					totalSent = 0;
					remain = propData.Length - totalSent;

					// This loop uses the same chunking, per-chunk timeout and cancellation rules
					// as the PUT, but raises no progress events.
					while (remain > 0)
					{
						if (remain > maxBytes)
							sendBytes = maxBytes;
						else
							sendBytes = remain;

                        CancellationTokenSource timeoutSource = new CancellationTokenSource();

						try
						{
                            timeoutSource.CancelAfter(timeout * 1000);

                            if (cancellationToken == CancellationToken.None)
                            {   
                                 await stream.WriteAsync(propData, totalSent, sendBytes, timeoutSource.Token);
                            }
                            else
                            {
                                CancellationTokenSource linkToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
                                await stream.WriteAsync(propData, totalSent, sendBytes, linkToken.Token);
                            }
						}
						catch (TaskCanceledException)
						{
                            if(timeoutSource.IsCancellationRequested)
                                throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                            else
                                throw new Exception("Operation was cancelled!");
                        }

						totalSent += sendBytes;
						remain = remain - sendBytes;
					}

					// The PROPPATCH reply is read to completion, but its text is not added to the
					// transcript.
					response = await davRequest.GetResponseAsync();

					stream.Dispose();
					stream = response.GetResponseStream();
					buffer = await ReadStreamAsync(stream, 0);

					smtpConversation.Append("End to Add Bcc" + Environment.NewLine);
					await AppendLogAsync("End to Add Bcc" + Environment.NewLine);
				}

				// The MOVE sends no body; the Destination header carries the mailbox URL the item
				// is moved to.
				davRequest = WebRequest.Create(itemUrl) as HttpWebRequest;

				if (domain.Length == 0)
					davRequest.Credentials = new NetworkCredential(strUser, pwd);
				else
					davRequest.Credentials = new NetworkCredential(strUser, pwd, domain);

                if (this.cookies != null)
                {
                    davRequest.CookieContainer = new CookieContainer();

                    foreach (Cookie cookie in this.cookies)
                    {
                        davRequest.CookieContainer.Add(new Uri(host), cookie);
                    }
                }
 
				davRequest.Method = "MOVE";

				davRequest.Headers["Destination"] = mailbox;

				smtpConversation.Append("Ready to MOVE" + Environment.NewLine);
				await AppendLogAsync("Ready to MOVE" + Environment.NewLine);
		
				response = await davRequest.GetResponseAsync();

				smtpConversation.Append("End to Move" + Environment.NewLine);
				await AppendLogAsync("End to Move" + Environment.NewLine);

				// Only the MOVE reply is decoded and returned, so callers see the final filing
				// result rather than the PUT or PROPPATCH replies.
				stream = response.GetResponseStream();
				buffer = await ReadStreamAsync(stream, 0);
				responseText = System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length);
					
				smtpConversation.Append(responseText);
				await AppendLogAsync(responseText);

				return responseText;
			}
			catch (Exception ep)
			{
				// Any failure is added to the transcript before it is rethrown, so the
				// conversation log shows where the sequence stopped.
				smtpConversation.Append(ep.ToString());
				throw ep;
			}
		}
    }
}
