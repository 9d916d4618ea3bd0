/*
 * Appends text to a log file through Windows.Storage, and signs in to an Exchange web server by
 * posting a login form, keeping the returned cookies in the shared cookies field. FbaLoginAsync
 * writes its progress and any failure text to smtpConversation, logs through AppendLogAsync, and
 * rethrows errors to its caller.
 */
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;
namespace CalsaFen
{
    internal sealed partial class SmtpClientCore : ISmtpClientClass
    {
        private async Task AppendLogAsync(string text)
        {
            // A null or empty logFileName turns logging off.
            if (logFileName == null || logFileName.Length == 0)
            {
                return;
            }

            try
            {
                string filePath = ResolveFilePath(logFileName);
                // The path is split at its last slash or backslash, so a folder path ending in
                // "logs" plus "smtp.txt" yields that folder and "smtp.txt"; with no separator the
                // index is -1, Substring throws, and the catch below ends the call.
                int separatorIndex = filePath.LastIndexOfAny("\\/".ToCharArray());
                string folderPath = filePath.Substring(0, separatorIndex);
                string fileName = filePath.Substring(separatorIndex + 1);
                StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(folderPath);
                // OpenIfExists lets each call add to the same file.
                StorageFile file = await folder.CreateFileAsync(fileName, CreationCollisionOption.OpenIfExists);
                await FileIO.AppendTextAsync(file, text, global::Windows.Storage.Streams.UnicodeEncoding.Utf8);
            }
            catch (Exception)
            {
            }
        }

        private async Task FbaLoginAsync(string url, SmtpServer2 credentials)
        {
            try
            {
                string authUrl = string.Concat(url.Substring(0, url.IndexOf("/", 8)), "/exchweb/bin/auth/owaauth.dll");
                string userName = currentServer.Alias;
                // Alias is preferred; User is used only when Alias is empty.
                if (userName.Length == 0)
                {
                    userName = currentServer.User;
                }
                // For a "domain\name" value, only the text after the first backslash is kept.
                int backslashIndex = userName.IndexOf("\\");
                if (backslashIndex != -1)
                {
                    userName = userName.Substring(backslashIndex + 1);
                }
                string destinationUrl = string.Concat(url.Substring(0, url.IndexOf("/", 8)), "/exchange/", userName);
                HttpWebRequest request = WebRequest.Create(authUrl) as HttpWebRequest;
                string user = credentials.User;
                string password = credentials.Password;
                request.Method = "POST";
                request.CookieContainer = new CookieContainer();
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] postBytes = Encoding.UTF8.GetBytes(string.Format("destination={0}&username={1}&password={2}",
                    WebUtility.UrlEncode(destinationUrl), WebUtility.UrlEncode(user), WebUtility.UrlEncode(password)));
                smtpConversation.Append("Try Form-Based Authentication\r\n");
                await AppendLogAsync("Try Form-Based Authentication\r\n");
                Stream requestStream = await request.GetRequestStreamAsync();
                await requestStream.WriteAsync(postBytes, 0, postBytes.Length);
                WebResponse response = await request.GetResponseAsync();
                requestStream.Dispose();
                HttpWebResponse httpResponse = (HttpWebResponse)response;
                // A response with fewer than two cookies counts as a failed login.
                if (httpResponse.Cookies.Count < 2)
                {
                    throw new Exception("Failed to login to OWA FBA. Be sure your domain and password are correct.");
                }
                cookies = httpResponse.Cookies;
            }
            catch (Exception ex)
            {
                // The full exception text is added to the conversation before rethrowing.
                string message = ex.ToString();
                message += "\r\n";
                smtpConversation.Append(message);
                throw ex;
            }
        }
    }
}
