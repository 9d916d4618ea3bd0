using System;

using System.IO;
using System.Net;
using System.Runtime;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaFen
{
    #pragma warning disable 109

    internal sealed partial class SmtpClientCore : global::CalsaFen.ISmtpClientClass
    {
        /// <summary>
        /// PUTs the message to Address, PROPPATCHes its Bcc when the message has one, then MOVEs it
        /// to Destination and returns the body of the MOVE response. Every failure is logged and
        /// rethrown.
        /// </summary>
        private async Task<string> SendMailByDavAsync(string Address, string User, string Password, byte[] MessageBytes, string Destination)
        {
            try
            {
                HttpWebRequest Request = WebRequest.Create(Address) as HttpWebRequest;
                string BaseUrl = Address.Substring(0, Address.IndexOf("/", 8));
                if (cookies != null)
                {
                    // Each request gets a fresh container, and every cookie is registered under
                    // BaseUrl.
                    Request.CookieContainer = new CookieContainer();
                    foreach (Cookie cookie in cookies)
                    {
                        Request.CookieContainer.Add(new Uri(BaseUrl), cookie);
                    }
                }

                string Account = User;
                string AccountPassword = Password;
                string Domain = "";
                int DomainSeparatorIndex = Account.IndexOf("\\");
                if (DomainSeparatorIndex != -1)
                {
                    Domain = Account.Substring(0, DomainSeparatorIndex);
                    Account = Account.Substring(DomainSeparatorIndex + 1);
                }

                if (Domain.Length == 0)
                {
                    Request.Credentials = new NetworkCredential(Account, AccountPassword);
                }
                else
                {
                    Request.Credentials = new NetworkCredential(Account, AccountPassword, Domain);
                }

                Request.Method = "PUT";
                Request.ContentType = "message/rfc822";
                smtpConversation.Append("Ready to PUT data\r\n");
                await AppendLogAsync("Ready to PUT data\r\n");

                Stream RequestStream = await Request.GetRequestStreamAsync();

                // Connected and Authorized are raised only after GetRequestStreamAsync has
                // returned, and both fire before any body byte is written.
                EventHandler<StatusEventArgs> StatusHandler = EventRegistrationTokenTable<EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref connectedTokens).InvocationList;
                if (StatusHandler != null)
                {
                    StatusEventArgs connectedArgs = new StatusEventArgs();
                    connectedArgs.Status = "Connected";
                    StatusHandler(this, connectedArgs);
                }

                int BytesSent = 0;
                // Inside the loop, BytesSent plus BytesLeft always equals MessageBytes.Length. For
                // example, 10 bytes with a block size of 4 are written as 4, 4 and 2. An empty
                // message skips the loop and raises no progress event.
                int BytesLeft = MessageBytes.Length - BytesSent;
                int BlockSize = SO_MAX_MSG_SIZE;
                int BlockLength = 0;

                StatusHandler = EventRegistrationTokenTable<EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref authorizedTokens).InvocationList;
                if (StatusHandler != null)
                {
                    StatusEventArgs authorizedArgs = new StatusEventArgs();
                    authorizedArgs.Status = "Authorized";
                    StatusHandler(this, authorizedArgs);
                }

                while (BytesLeft > 0)
                {
                    if (BytesLeft > BlockSize)
                    {
                        BlockLength = BlockSize;
                    }
                    else
                    {
                        BlockLength = BytesLeft;
                    }

                    // Each block gets its own timeout, so the limit applies per block and not to
                    // the whole upload.
                    CancellationTokenSource ChunkTimeout = new CancellationTokenSource();
                    try
                    {
                        ChunkTimeout.CancelAfter(timeoutSeconds * 1000);
                        if (cancellationToken == CancellationToken.None)
                        {
                            await RequestStream.WriteAsync(MessageBytes, BytesSent, BlockLength, ChunkTimeout.Token);
                        }
                        else
                        {
                            CancellationTokenSource LinkedTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, ChunkTimeout.Token);
                            await RequestStream.WriteAsync(MessageBytes, BytesSent, BlockLength, LinkedTimeout.Token);
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        if (ChunkTimeout.IsCancellationRequested)
                        {
                            throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                        }
                        throw new Exception("Operation was cancelled!");
                    }

                    BytesSent += BlockLength;
                    BytesLeft -= BlockLength;

                    EventHandler<SmtpDataStreamEventArgs> DataStreamHandler = EventRegistrationTokenTable<EventHandler<SmtpDataStreamEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref sendingDataStreamTokens).InvocationList;
                    if (DataStreamHandler != null)
                    {
                        SmtpDataStreamEventArgs streamArgs = new SmtpDataStreamEventArgs();
                        // Sent is cumulative and reaches Total on the last block.
                        streamArgs.Sent = BytesSent;
                        streamArgs.Total = MessageBytes.Length;
                        DataStreamHandler(this, streamArgs);
                    }
                }

                smtpConversation.Append("End to PUT data\r\n");
                await AppendLogAsync("End to PUT data\r\n");

                // The response is awaited only after the last block has been written, and the
                // request stream is disposed after that.
                WebResponse Response = await Request.GetResponseAsync();
                RequestStream.Dispose();
                // From here on, RequestStream holds response streams as well.
                RequestStream = Response.GetResponseStream();
                byte[] ResponseBytes = await ReadBlockAsync(RequestStream, 0);
                string ResponseBody = Encoding.UTF8.GetString(ResponseBytes, 0, ResponseBytes.Length);
                smtpConversation.Append(ResponseBody);
                await AppendLogAsync(ResponseBody);

                int BccStart = 0;
                int BccLength = 0;
                string BccValue = "";
                HttpWebRequest BccRequest = null;
                // This branch runs only when the message has a Bcc header. BccValue receives the
                // header's value.
                if (MimeHelper.ParseNamedHeader((ByteCursor)MessageBytes, "Bcc", ref BccValue, ref BccStart, ref BccLength))
                {
                    // HtmlEncode escapes <, >, & and quotes so the header value cannot break the
                    // XML.
                    string PropPatchXml = string.Concat("<?xml version=\"1.0\" encoding=\"UTF-8\"?><d:propertyupdate xmlns:d=\"DAV:\" xmlns:header=\"urn:schemas:mailheader:\" ><d:set><d:prop><header:bcc>", WebUtility.HtmlEncode(BccValue), "</header:bcc></d:prop></d:set></d:propertyupdate>");
                    byte[] PropPatchBytes = Encoding.UTF8.GetBytes(PropPatchXml);
                    smtpConversation.Append("Add Bcc\r\n");
                    await AppendLogAsync("Add Bcc\r\n");

                    // Each request is a new HttpWebRequest, so credentials and cookies must be set
                    // again.
                    BccRequest = WebRequest.Create(Address) as HttpWebRequest;
                    if (Domain.Length == 0)
                    {
                        BccRequest.Credentials = new NetworkCredential(Account, AccountPassword);
                    }
                    else
                    {
                        BccRequest.Credentials = new NetworkCredential(Account, AccountPassword, Domain);
                    }

                    if (cookies != null)
                    {
                        BccRequest.CookieContainer = new CookieContainer();
                        foreach (Cookie cookie in cookies)
                        {
                            BccRequest.CookieContainer.Add(new Uri(BaseUrl), cookie);
                        }
                    }

                    BccRequest.Method = "PROPPATCH";
                    BccRequest.ContentType = "text/xml";
                    // The PUT response stream is disposed before the variable takes the PROPPATCH
                    // request stream.
                    RequestStream.Dispose();
                    RequestStream = await BccRequest.GetRequestStreamAsync();

                    BytesSent = 0;
                    BytesLeft = PropPatchBytes.Length - BytesSent;
                    BlockSize = SO_MAX_MSG_SIZE;
                    BlockLength = 0;
                    // This is the same block loop as the PUT, but it raises no progress events.
                    while (BytesLeft > 0)
                    {
                        if (BytesLeft > BlockSize)
                        {
                            BlockLength = BlockSize;
                        }
                        else
                        {
                            BlockLength = BytesLeft;
                        }

                        CancellationTokenSource BccChunkTimeout = new CancellationTokenSource();
                        try
                        {
                            BccChunkTimeout.CancelAfter(timeoutSeconds * 1000);
                            if (cancellationToken == CancellationToken.None)
                            {
                                await RequestStream.WriteAsync(PropPatchBytes, BytesSent, BlockLength, BccChunkTimeout.Token);
                            }
                            else
                            {
                                CancellationTokenSource BccLinkedTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, BccChunkTimeout.Token);
                                await RequestStream.WriteAsync(PropPatchBytes, BytesSent, BlockLength, BccLinkedTimeout.Token);
                            }
                        }
                        catch (TaskCanceledException)
                        {
                            if (BccChunkTimeout.IsCancellationRequested)
                            {
                                throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                            }
                            throw new Exception("Operation was cancelled!");
                        }

                        BytesSent += BlockLength;
                        BytesLeft -= BlockLength;
                    }

                    Response = await BccRequest.GetResponseAsync();
                    RequestStream.Dispose();
                    RequestStream = Response.GetResponseStream();
                    ResponseBytes = await ReadBlockAsync(RequestStream, 0);
                    smtpConversation.Append("End to Add Bcc\r\n");
                    await AppendLogAsync("End to Add Bcc\r\n");
                }

                // The MOVE runs whether or not a Bcc was patched, and it reuses the BccRequest
                // variable.
                BccRequest = WebRequest.Create(Address) as HttpWebRequest;
                if (Domain.Length == 0)
                {
                    BccRequest.Credentials = new NetworkCredential(Account, AccountPassword);
                }
                else
                {
                    BccRequest.Credentials = new NetworkCredential(Account, AccountPassword, Domain);
                }

                if (cookies != null)
                {
                    BccRequest.CookieContainer = new CookieContainer();
                    foreach (Cookie cookie in cookies)
                    {
                        BccRequest.CookieContainer.Add(new Uri(BaseUrl), cookie);
                    }
                }

                BccRequest.Method = "MOVE";
                // The Destination header names the target of the MOVE. No request body is written.
                BccRequest.Headers["Destination"] = Destination;
                smtpConversation.Append("Ready to MOVE\r\n");
                await AppendLogAsync("Ready to MOVE\r\n");

                Response = await BccRequest.GetResponseAsync();
                smtpConversation.Append("End to Move\r\n");
                await AppendLogAsync("End to Move\r\n");

                RequestStream = Response.GetResponseStream();
                ResponseBytes = await ReadBlockAsync(RequestStream, 0);
                ResponseBody = Encoding.UTF8.GetString(ResponseBytes, 0, ResponseBytes.Length);
                smtpConversation.Append(ResponseBody);
                await AppendLogAsync(ResponseBody);
                return ResponseBody;
            }
            catch (Exception ex)
            {
                // ex.ToString() logs the exception type and stack, and the bare throw keeps the
                // original stack trace.
                smtpConversation.Append(ex.ToString());
                throw;
            }
        }
    }
}
