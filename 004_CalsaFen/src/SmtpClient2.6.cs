/*
 * Stores a message on an Exchange server over HTTP instead of sending it by SMTP.
 * SendViaWebDavAsync builds a draft URL and a submission URL from the copied settings and logs the
 * steps into the shared conversation buffer. It then hands both URLs to the upload routine. If the
 * server answers with status 440, FormAuthenticateAsync posts the credentials to the OWA login
 * form and keeps the returned cookies. The upload is then tried once more. ReadStreamAsync reads a
 * whole stream into a byte array, applying a fresh timeout to each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Text;

namespace CalsaFen
{
    /// <summary>
    /// Implementation for the SmtpClient
    /// </summary>
    internal sealed partial class SmtpClient2 : ISmtpClientClass
    {
        /// <summary>
        /// Builds the draft and submission URLs, uploads the data, and retries once after form
        /// login if the first attempt gets status 440.
        /// </summary>
        private async Task SendViaWebDavAsync(SmtpServer2 settings, byte[] data)
        {
            // Clears cookies from any earlier form login, so the first attempt goes out without
            // them.
            lt = null;
            lk = settings.Copy();

            string alias = lk.Alias;
            if (alias.Length == 0)
            {
                alias = lk.User;
            }
            int pos = alias.IndexOf("\\");
            if (pos != -1)
            {
                alias = alias.Substring(pos + 1);
            }

            // The counter is read before it is incremented and wraps back to 0 once it passes 90,
            // so the values passed in stay within 0 to 90.
            string fileName = MimeHelper.GenerateMessageId("", default(ReplyQuoteStyle), DateTime.Now.Ticks, lc++);
            if (lc > 90)
            {
                lc = 0;
            }

            // Drops the first character of the generated id. When the id contains '@', it keeps
            // only the text before the character just ahead of the '@'; otherwise it also drops
            // the last character.
            fileName = fileName.Substring(1);
            pos = fileName.LastIndexOf('@');
            if (pos != -1)
            {
                fileName = fileName.Substring(0, pos - 1);
            }
            else
            {
                fileName = fileName.Substring(0, fileName.Length - 1);
            }

            string url = lk.Server;
            string drafts = settings.Drafts;
            if (drafts.Length == 0)
            {
                drafts = "drafts";
            }

            // A server value with no slash counts as a bare host and is expanded to
            // host/exchange/alias/drafts/name.eml. A value that already contains a path is used as
            // given.
            if (url.IndexOf("/") == -1)
            {
                url = url + "/exchange/" + alias + "/" + drafts + "/" + fileName + ".eml";
            }

            // Adds a scheme only when the value does not already start with "http". Plain HTTP is
            // used for ConnectNormal and HTTPS for every other mode.
            if (string.Compare(url, 0, "http", 0, "http".Length) != 0)
            {
                if (lk.ConnectType == ConnectionMode.ConnectNormal)
                {
                    url = "http://" + url;
                }
                else
                {
                    url = "https://" + url;
                }
            }

            string destination = url;
            pos = url.IndexOf("/" + alias + "/");
            if (pos != -1)
            {
                destination = url.Substring(0, pos + alias.Length + 2);
                destination += "##DavMailSubmissionURI##/";
            }

            // Resets the conversation log and related state so that only this send is recorded.
            ld.Remove(0, ld.Length);
            ll = "";
            lr.Clear();
    
            ld.Append("Resolving server ...\r\n");
            ld.Append(lk.ToConversationString());
            ld.Append("\r\n");

            await lv(ld.ToString());

            ld.Append("Prepare PUT DATA\r\n");
            await lv("Prepare PUT DATA\r\n");

            ld.Append(url);
            ld.Append("\r\n");
            await lv(url);

            await lv("\r\n");

            // The event delegate is read once, so both status notifications go to the same
            // subscribers.
            EventHandler<StatusEventArgs> handler = kt;

            try
            {
                await mo(url, lk.User, lk.Password, data, destination);
                if (handler != null)
                {
                    handler(this, new StatusEventArgs() { Status = "Disconnecting ..." });
                }
                return;
            }
            catch (WebException e)
            {
                // Authentication Required
                HttpWebResponse response = (HttpWebResponse)e.Response;
                if (response == null)
                {
                    throw e;
                }

                // Any WebException without a response, or with a status other than 440, is passed
                // on. Only status 440 leads to the login and retry below.
                if ((int)response.StatusCode != 440)
                {
                    throw e;
                }
            }

            // The cookies that the login stores in lt are expected to carry the second upload.
            await FormAuthenticateAsync(settings, url);

            await mo(url, lk.User, lk.Password, data, destination);

            if (handler != null)
            {
                handler(this, new StatusEventArgs() { Status = "Disconnecting ..." });
            }
            return;
        }

        /// <summary>
        /// Posts the credentials to the server's OWA form-login endpoint and keeps the session
        /// cookies for later requests.
        /// </summary>
        private async Task FormAuthenticateAsync(SmtpServer2 settings, string baseUrl)
        {
            try
            {
                // Searching for "/" from index 8 skips the slashes after the scheme, so the text
                // before it is the scheme plus host. If no later slash exists, Substring throws,
                // and that exception is logged and rethrown below.
                HttpWebRequest request = WebRequest.Create(baseUrl.Substring(0, baseUrl.IndexOf("/", 8)) + "/exchweb/bin/auth/owaauth.dll") as HttpWebRequest;
                string enc_alias = lk.Alias;
                if (enc_alias.Length == 0)
                {
                    enc_alias = lk.User;
                }
                int pos = enc_alias.IndexOf("\\");
                if (pos != -1)
                {
                    enc_alias = enc_alias.Substring(pos + 1);
                }
                string url = baseUrl.Substring(0, baseUrl.IndexOf("/", 8)) + "/exchange/" + enc_alias;
                string user = settings.User;
                string pwd = settings.Password;
                request.Method = "POST";
                request.CookieContainer = new CookieContainer();
                request.ContentType = "application/x-www-form-urlencoded";
                // The destination, user and password are each URL-escaped, and a null user or
                // password is sent as an empty string.
                byte[] data = System.Text.Encoding.UTF8.GetBytes(
                    string.Format("destination={0}&username={1}&password={2}",
                    Uri.EscapeDataString(url), Uri.EscapeDataString(user ?? ""), Uri.EscapeDataString(pwd ?? ""))
                );

                ld.Append("Try Form-Based Authentication\r\n");
                await lv("Try Form-Based Authentication\r\n");

                Stream stream;

                stream = await request.GetRequestStreamAsync();

                await stream.WriteAsync(data, 0, data.Length);
                WebResponse response = await request.GetResponseAsync();
                stream.Dispose();
                HttpWebResponse resp = (HttpWebResponse)response;
                // The login counts as successful only when the response sets at least two cookies.
                if (resp.Cookies.Count < 2)
                {
                    throw new Exception("Failed to login to OWA FBA. Be sure your domain and password are correct.");
                }
                lt = resp.Cookies;

                request = null;
                data = null;

                return;
            }
            catch (Exception e)
            {
                // The full exception text is added to the conversation log before it is rethrown,
                // so callers can see why the login failed.
                string strConversation = e.ToString();
                strConversation += "\r\n";
                ld.Append(strConversation);
                throw e;
            }
        }

        /// <summary>
        /// Reads until the stream returns 0 bytes and returns exactly the bytes read. Each read
        /// asks for one 8192-byte chunk.
        /// </summary>
        private async Task<byte[]> ReadStreamAsync(Stream i_InputStream, int bufferHint)
        {
                int chunk = 8192; //chunk size

                if (bufferHint <= 0)
                {
                   bufferHint = chunk * 2;
                }

                // With no hint, buffsize is 16384 + 8192 = 24576, which leaves room for at least
                // one full chunk.
                int buffsize = bufferHint + chunk;
                byte[] buffer = new byte[buffsize + 1];
                int read = 0;

                int offset = 0;
                CancellationTokenSource timeoutSource;
                while (true)
                {
                    // A new timeout source is made for every read, so kz limits each read in
                    // seconds rather than the whole transfer.
                    timeoutSource = new CancellationTokenSource();

                    try
                    {
                       timeoutSource.CancelAfter(kz * 1000);
                     
                       // When a caller token is set, it is linked with the timeout so that either
                       // one can stop the read.
                       if (ls == CancellationToken.None)
                       {
                            read = await i_InputStream.ReadAsync(buffer, offset, chunk, timeoutSource.Token);
                       }
                       else
                       {
                            var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(ls, timeoutSource.Token);
                            read = await i_InputStream.ReadAsync(buffer, offset, chunk, cancellationTokenSource.Token);
                       }
                    }
                    catch (TaskCanceledException)
                    {
                        // Tells a timeout apart from a caller cancellation by checking which
                        // source fired.
                        if (timeoutSource.IsCancellationRequested)
                        {
                             throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                        }
                        else
                        {
                             throw new Exception("Operation was cancelled!");
                        }
                    }
                
                    if (read > 0)
                    {
                        offset += read;
                
                        // The buffer grows when less than one chunk of space is left after offset.
                        // For example, at offset 16384 with buffsize 24576 it grows to 24576 × 2 +
                        // 8192 = 57344. At 1 MiB or more it grows by 1 MiB plus one chunk each
                        // time.
                        if (buffsize <= chunk + offset)
                        {
                            if (buffsize < 1024 * 1024)
                            {
                                buffsize = buffsize * 2 + chunk;
                            }
                            else
                            {
                                buffsize = buffsize + 1024 * 1024 + chunk;
                            }
                            byte[] buff2 = new byte[buffsize];
                            System.Buffer.BlockCopy(buffer, 0, buff2, 0, offset);
                            buffer = buff2;
                        }
                        timeoutSource = null;
                        continue;
                    }
                
                    break;
                }
                
                // The result is trimmed to the exact byte count, and it is empty if the stream had
                // no data.
                byte[] retBuff = new byte[offset];
                System.Buffer.BlockCopy(buffer, 0, retBuff, 0, offset);
                return retBuff;
        }
    }
}
