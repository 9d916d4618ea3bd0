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
                var httpAddr = user;
                var httpPass = password;


                string username = "";
                var idx = httpAddr.IndexOf("\\");
                if (idx != -1)
                {
                    username = httpAddr.Substring(0, idx);
                    httpAddr = httpAddr.Substring(idx + 1);
                }

                if (username.Length == 0)
                {
                    r.Credentials = new NetworkCredential(httpAddr, httpPass);
                }
                else
                {
                    r.Credentials = new NetworkCredential(httpAddr, httpPass, username);
                }

                if (username.Length == 0)
                {
                    r.Credentials = new NetworkCredential(httpAddr, httpPass);
                }
                else
                {
                    r.Credentials = new NetworkCredential(httpAddr, httpPass, username);
                }
                r.Method = "POST";
                r.ContentType = "text/xml";

                this.smtpConversation.Append(ResourceStrings.LookupString("", 61843));
                await this.ReadResponseAsync(ResourceStrings.LookupString("", 61843));

                Stream requestStream = await r.GetRequestStreamAsync();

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

                    var ctsa = new CancellationTokenSource();
                    CancellationTokenSource tokenSource3 = null;

                    try
                    {
                        ctsa.CancelAfter(this.timeoutSeconds * 1000);
                        if (this.cancellationToken == CancellationToken.None)
                        {
                            await requestStream.WriteAsync(data, sent, sendSize, ctsa.Token);
                        }
                        else
                        {
                            tokenSource3 = CancellationTokenSource.CreateLinkedTokenSource(this.cancellationToken, ctsa.Token);
                            await requestStream.WriteAsync(data, sent, sendSize, tokenSource3.Token);
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        if (ctsa.IsCancellationRequested)
                        {
                            throw new Exception("Timeout");
                        }

                        throw new Exception("Canceled");
                    }

                    sent += sendSize;
                    left -= sendSize;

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
                await this.ReadResponseAsync("\r\n");

                this.smtpConversation.Append("0\r\n\r\n");
                await this.ReadResponseAsync("0\r\n\r\n");

                WebResponse response = await r.GetResponseAsync();

                this.smtpConversation.Append("\r\n\r\n");
                await this.ReadResponseAsync("\r\n\r\n");

                // Read the response
                requestStream.Dispose();
                requestStream = response.GetResponseStream();
                var recvBytes = await this.ReadBytesAsync(requestStream, 0);
                requestStream.Dispose();
                response.Dispose();

                var recvstr = Encoding.UTF8.GetString(recvBytes, 0, recvBytes.Length);
                this.smtpConversation.Append(recvstr);
                await this.ReadResponseAsync(recvstr);

                return recvstr;
            }
            catch (Exception ep)
            {
                this.smtpConversation.Append(ep.ToString());
                throw ep;
            }
        }
    }
}
