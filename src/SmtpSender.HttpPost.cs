/*
 * Sends a byte payload as an HTTP POST with text/xml content and returns the server's reply
 * decoded as UTF-8 text. The user string may carry a domain before a backslash, which is split off
 * to build the network credentials. The body is written in chunks of at most SO_MAX_MSG_SIZE
 * bytes, each under its own timeout and optionally linked to the instance cancellation token.
 * Status and progress events are raised along the way. Each step is recorded in smtpConversation
 * and the log, and any exception is also recorded there before being rethrown.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaFen
{
    internal sealed partial class SmtpSender : ISmtpClientClass
    {
        private async Task<string> HttpPost(string address, string user, string password, byte[] data)
        {
            try
            {
                HttpWebRequest r = WebRequest.Create(address) as HttpWebRequest;
                var httpUser = user;
                var httpPass = password;


                string domain = "";
                // A user such as "dom\name" gives domain "dom" and user "name"; without a
                // backslash the domain stays empty and the two-argument credential is used.
                var idx = httpUser.IndexOf("\\");
                if (idx != -1)
                {
                    domain = httpUser.Substring(0, idx);
                    httpUser = httpUser.Substring(idx + 1);
                }

                if (domain.Length == 0)
                {
                    r.Credentials = new NetworkCredential(httpUser, httpPass);
                }
                else
                {
                    r.Credentials = new NetworkCredential(httpUser, httpPass, domain);
                }

                if (domain.Length == 0)
                {
                    r.Credentials = new NetworkCredential(httpUser, httpPass);
                }
                else
                {
                    r.Credentials = new NetworkCredential(httpUser, httpPass, domain);
                }
                r.Method = "POST";
                r.ContentType = "text/xml";

                this.smtpConversation.Append(ResourceStrings.LookupString("", 61843));
                await this.AppendLogAsync(ResourceStrings.LookupString("", 61843));

                // The request stream is opened before the status events are raised, so handlers
                // see "header sent" only once the connection accepts a body.
                Stream requestStream = await r.GetRequestStreamAsync();

                // InvocationList is null when no handler is registered, so each event is raised
                // only if the list exists.
                var statusHandlers = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.connectedHandlers).InvocationList;
                if (statusHandlers != null)
                {
                    var sendArgs = new SmtpStatusEventArgs();
                    sendArgs.Status = "header sent";
                    statusHandlers(this, sendArgs);
                }
                statusHandlers = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.authorizedHandlers).InvocationList;
                if (statusHandlers != null)
                {
                    var sendArgs = new SmtpStatusEventArgs();
                    sendArgs.Status = "sending data";
                    statusHandlers(this, sendArgs);
                }

                // With a 10-byte payload and a msgSize of 4, the loop writes chunks of 4, 4 and 2
                // bytes. An empty payload skips the loop entirely and raises no progress event.
                int sent = 0;
                int left = data.Length - sent;
                int msgSize = SO_MAX_MSG_SIZE;
                int sendSize = 0;

                while (left > 0)
                {
                    if (left > msgSize)
                    {
                        sendSize = msgSize;
                    }
                    else
                    {
                        sendSize = left;
                    }

                    // A fresh timeout source per chunk means timeoutSeconds limits each write, not
                    // the whole upload.
                    var timeoutSource = new CancellationTokenSource();
                    CancellationTokenSource linkedSource = null;

                    try
                    {
                        timeoutSource.CancelAfter(this.timeoutSeconds * 1000);
                        if (this.cancellationToken == CancellationToken.None)
                        {
                            await requestStream.WriteAsync(data, sent, sendSize, timeoutSource.Token);
                        }
                        else
                        {
                            // Linking lets either the caller's token or the per-chunk timeout
                            // cancel the write.
                            linkedSource = CancellationTokenSource.CreateLinkedTokenSource(this.cancellationToken, timeoutSource.Token);
                            await requestStream.WriteAsync(data, sent, sendSize, linkedSource.Token);
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        // The timeout source tells the two cancellation causes apart. If it fired,
                        // the write timed out; otherwise the caller's token cancelled it.
                        if (timeoutSource.IsCancellationRequested)
                        {
                            throw new Exception("Timeout");
                        }

                        throw new Exception("Canceled");
                    }

                    sent += sendSize;
                    left -= sendSize;

                    // Progress reports the running byte count after each chunk against the full
                    // payload length.
                    var progressHandlers = EventRegistrationTokenTable<EventHandler<SmtpDataStreamProgressArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.sendingDataStreamHandlers).InvocationList;
                    if (progressHandlers != null)
                    {
                        var sendArgs = new SmtpDataStreamProgressArgs();
                        sendArgs.Sent = sent;
                        sendArgs.Total = data.Length;
                        progressHandlers(this, sendArgs);
                    }
                }

                // end post
                this.smtpConversation.Append("\r\n");
                // These trailer strings only go to the conversation record and log; nothing here
                // writes them to the request stream.
                await this.AppendLogAsync("\r\n");

                this.smtpConversation.Append("0\r\n\r\n");
                await this.AppendLogAsync("0\r\n\r\n");

                // Requesting the response ends the upload and waits for the server's reply.
                WebResponse response = await r.GetResponseAsync();

                this.smtpConversation.Append("\r\n\r\n");
                await this.AppendLogAsync("\r\n\r\n");

                // Read the response
                requestStream.Dispose();
                // The same variable is reused for the response stream after the request stream is
                // disposed.
                requestStream = response.GetResponseStream();
                var recvBytes = await this.ReadBytesAsync(requestStream, 0);
                requestStream.Dispose();
                response.Dispose();

                // The whole reply is decoded as UTF-8 regardless of any charset the response
                // declares.
                var recvstr = Encoding.UTF8.GetString(recvBytes, 0, recvBytes.Length);
                this.smtpConversation.Append(recvstr);
                await this.AppendLogAsync(recvstr);

                return recvstr;
            }
            catch (Exception ep)
            {
                // The exception text is kept in the conversation record so the failed exchange can
                // be inspected after the rethrow.
                this.smtpConversation.Append(ep.ToString());
                throw ep;
            }
        }
    }
}
