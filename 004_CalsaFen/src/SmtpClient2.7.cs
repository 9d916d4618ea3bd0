/*
 * Uploads a raw RFC 822 message to a WebDAV URL and then moves it to a destination URL, reporting
 * status and progress along the way. SendRequestAsync sends its HTTP requests in a fixed order: a
 * PUT of the message bytes, then a PROPPATCH that stores the Bcc header value only when the
 * message carries one, then a MOVE with a Destination header. All of them share the same parsed
 * credentials and fresh copies of the cookies in lt. Every body write runs under a per-chunk
 * timeout from kz combined with the token in ls. Each stage is appended to ld and passed to lv,
 * and the MOVE response text is the result.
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
    internal sealed partial class SmtpClient2 : ISmtpClientClass
    {

        private async Task<string> SendRequestAsync(string url, string userName, string password, byte[] data, string destination)
        {
            try
            {
                var request = WebRequest.Create(url) as HttpWebRequest;

                var hostUrl = url.Substring(0, url.IndexOf("/", 8));


                // When lt is null, no container is set and no cookies are sent with this request.
                if (this.lt != null)
                {
                    request.CookieContainer = new CookieContainer();

                    foreach (Cookie cookie in this.lt)
                    {
                        request.CookieContainer.Add(new Uri(hostUrl), cookie);
                    }
                }

                String login = userName;
                String secret = password;
                String domain = "";
                int separatorIndex = 0;


                separatorIndex = login.IndexOf(@"\");
                if (separatorIndex != -1)
                {
                    domain = login.Substring(0, separatorIndex);
                    login = login.Substring(separatorIndex + 1);
                }

                if (domain.Length == 0)
                {
                    request.Credentials = new NetworkCredential(login, secret);
                }
                else
                {
                    request.Credentials = new NetworkCredential(login, secret, domain);
                }

                // The message goes up as a single PUT body typed message/rfc822, so data must
                // already hold the complete MIME message including its headers.
                request.Method = "PUT";
                request.ContentType = "message/rfc822";

                ld.Append("Ready to PUT data\r\n");
                await lv("Ready to PUT data\r\n");

                Stream output = await request.GetRequestStreamAsync();

                // InvocationList is null when no handler is registered, hence the check. Both
                // Connected and Authorized are raised once the request stream exists, before any
                // body byte is written.
                var statusHandler = EventRegistrationTokenTable<EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref ks).InvocationList;
                if (statusHandler != null)
                {
                    statusHandler(this, new StatusEventArgs { Status = "Connected" });
                }

                // Writes go out in pieces of at most SO_MAX_MSG_SIZE bytes. With a size of 4096, a
                // 10000-byte message goes out as 4096, 4096 and 1808, while empty data writes
                // nothing and raises no progress event.
                int offset = 0;
                int remaining = data.Length - offset;
                var chunkSize = SO_MAX_MSG_SIZE;
                int count = 0;

                statusHandler = EventRegistrationTokenTable<EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref kv).InvocationList;
                if (statusHandler != null)
                {
                    statusHandler(this, new StatusEventArgs { Status = "Authorized" });
                }

                while (remaining > 0)
                {
                    if (remaining > chunkSize)
                    {
                        count = chunkSize;
                    }
                    else
                    {
                        count = remaining;
                    }

                    // A new timer source per chunk makes the kz limit apply to each write
                    // separately rather than to the whole upload. CancelAfter takes milliseconds,
                    // so kz = 30 gives 30000 ms.
                    var cts = new CancellationTokenSource();

                    try
                    {
                        cts.CancelAfter(this.kz * 1000);
                        if (this.ls == CancellationToken.None)
                        {
                            await output.WriteAsync(data, offset, count, cts.Token);
                        }
                        else
                        {
                            // The linked token cancels the write at whichever fires first, the
                            // token in ls or the chunk timeout.
                            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ls, cts.Token);
                            await output.WriteAsync(data, offset, count, linkedCts.Token);
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        // Checking the timer source tells the two causes apart: if it fired, the
                        // timeout message is thrown; otherwise the cancellation came from ls.
                        if (cts.IsCancellationRequested)
                        {
                            throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                        }
                        else
                        {
                            throw new Exception("Operation was cancelled!");
                        }
                    }

                    offset += count;
                    remaining -= count;

                    var progressHandler = EventRegistrationTokenTable<EventHandler<TransferProgressEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref kw).InvocationList;
                    if (progressHandler != null)
                    {
                        // Sent is the running total, so in the example above handlers see 4096,
                        // 8192 and then 10000 of 10000.
                        progressHandler(this, new TransferProgressEventArgs { Sent = offset, Total = data.Length });
                    }
                }

                ld.Append("End to PUT data\r\n");
                await lv("End to PUT data\r\n");

                // The response is awaited only after the whole body is written. Its bytes come
                // from mm on the response stream and are decoded as UTF-8 for ld and lv.
                var response = await request.GetResponseAsync();

                output.Dispose();

                output = response.GetResponseStream();
                var responseBytes = await mm(output, 0);
                var responseText = System.Text.Encoding.UTF8.GetString(responseBytes, 0, responseBytes.Length);

                ld.Append(responseText);
                await lv(responseText);

                var bccStart = 0;
                var bccEnd = 0;
                string bcc = "";
                HttpWebRequest propRequest = null;

                // The PROPPATCH is sent after the PUT so that the item already exists at url.
                // Ampersands are escaped first so that the &lt; and &gt; produced next do not
                // become &amp;lt; and &amp;gt;.
                if (MimeHelper.ParseNamedHeader(data, "Bcc", ref bcc, ref bccStart, ref bccEnd))
                {
                    // The bcc value is placed into the XML with its markup characters escaped.
                    var bccXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><d:propertyupdate xmlns:d=\"DAV:\" xmlns:header=\"urn:schemas:mailheader:\" ><d:set><d:prop><header:bcc>" + bcc.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") + "</header:bcc></d:prop></d:set></d:propertyupdate>";

                    byte[] bccData = System.Text.Encoding.UTF8.GetBytes(bccXml);

                    ld.Append("Add Bcc\r\n");
                    await lv("Add Bcc\r\n");

                    // A new request object is built for the second call, with credentials and
                    // cookies rebuilt from the same login, domain and lt values.
                    propRequest = WebRequest.Create(url) as HttpWebRequest;

                    if (domain.Length == 0)
                    {
                        propRequest.Credentials = new NetworkCredential(login, secret);
                    }
                    else
                    {
                        propRequest.Credentials = new NetworkCredential(login, secret, domain);
                    }

                    if (this.lt != null)
                    {
                        propRequest.CookieContainer = new CookieContainer();

                        foreach (Cookie cookie in this.lt)
                        {
                            propRequest.CookieContainer.Add(new Uri(hostUrl), cookie);
                        }
                    }

                    propRequest.Method = "PROPPATCH";
                    propRequest.ContentType = "text/xml";
                    output.Dispose();

                    output = await propRequest.GetRequestStreamAsync();

                    offset = 0;
                    remaining = bccData.Length - offset;
                    chunkSize = SO_MAX_MSG_SIZE;
                    count = 0;

                    // The XML body uses the same chunking, timeout and cancellation rules as the
                    // message, but raises no progress event.
                    while (remaining > 0)
                    {
                        if (remaining > chunkSize)
                        {
                            count = chunkSize;
                        }
                        else
                        {
                            count = remaining;
                        }

                        var mainCts = new CancellationTokenSource();

                        try
                        {
                            mainCts.CancelAfter(this.kz * 1000);
                            if (this.ls == CancellationToken.None)
                            {
                                await output.WriteAsync(bccData, offset, count, mainCts.Token);
                            }
                            else
                            {
                                var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ls, mainCts.Token);
                                await output.WriteAsync(bccData, offset, count, linkedCts.Token);
                            }
                        }
                        catch (TaskCanceledException)
                        {
                            if (mainCts.IsCancellationRequested)
                            {
                                throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                            }
                            else
                            {
                                throw new Exception("Operation was cancelled!");
                            }
                        }

                        offset += count;
                        remaining -= count;

                    }

                    var propResponse = await propRequest.GetResponseAsync();
                    output.Dispose();

                    output = propResponse.GetResponseStream();
                    var propResult = await mm(output, 0);

                    ld.Append("End to Add Bcc\r\n");
                    await lv("End to Add Bcc\r\n");

                    bccData = null;
                }

                // The MOVE runs whether or not a Bcc header was found and sends no body. The
                // target location is given only by the Destination header.
                propRequest = WebRequest.Create(url) as HttpWebRequest;

                if (domain.Length == 0)
                {
                    propRequest.Credentials = new NetworkCredential(login, secret);
                }
                else
                {
                    propRequest.Credentials = new NetworkCredential(login, secret, domain);
                }

                if (this.lt != null)
                {
                    propRequest.CookieContainer = new CookieContainer();

                    foreach (Cookie cookie in this.lt)
                    {
                        propRequest.CookieContainer.Add(new Uri(hostUrl), cookie);
                    }
                }

                propRequest.Method = "MOVE";
                propRequest.Headers["Destination"] = destination;

                ld.Append("Ready to MOVE\r\n");
                await lv("Ready to MOVE\r\n");

                var moveResponse = await propRequest.GetResponseAsync();

                ld.Append("End to Move\r\n");
                await lv("End to Move\r\n");

                // The decoded MOVE response is logged and returned as the method's result.
                output = moveResponse.GetResponseStream();
                var moveBytes = await mm(output, 0);
                var moveText = System.Text.Encoding.UTF8.GetString(moveBytes, 0, moveBytes.Length);

                ld.Append(moveText);

                await lv(moveText);

                return moveText;
            }
            catch (Exception ex)
            {
                // The full exception text is appended to ld before the exception propagates. This
                // records failures from any stage, including the plain Exceptions thrown above for
                // a timeout or cancellation.
                ld.Append(ex.ToString());
                throw ex;
            }

        }
    }
}
