/*
 * Loads text from a source string and decodes it with the given encoding. Sources beginning with a
 * looked-up scheme string are fetched through WebRequest, read by MimePart.ReadStreamAsync and
 * decoded. Other sources lacking a second looked-up marker get one of two looked-up prefixes.
 * Those then starting with a third looked-up prefix open as application URIs, and the rest open as
 * file paths; both are read whole through FileIO.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.IO;
using Windows.Storage.Streams;
using Windows.Storage;

namespace CalsaFen
{
    internal partial class ContentLoader
    {
        public static async Task<string> LoadTextAsync(string source, Encoding encoding)  
        {  
            string scheme = ResourceStrings.LookupString("", 59324);
            WebRequest request;
            WebResponse response;
            Stream responseStream;
            byte[] content = null;
            bool isAppPackageUri;
            StorageFile storageFile;
            IBuffer buffer;
            DataReader reader;

            // Compares only the first scheme.Length characters, ignoring case, so this is a prefix
            // test.
            if (String.Compare(source, 0, scheme, 0, scheme.Length, StringComparison.OrdinalIgnoreCase) == 0)
            {
                request = WebRequest.Create(source);

                response = await request.GetResponseAsync();
                responseStream = response.GetResponseStream();
                content = await MimePart.ReadStreamAsync(responseStream, 0);
                responseStream.Dispose();
                return encoding.GetString(content, 0, content.Length);
            }
            
            // An empty source skips prefixing and goes on unchanged.
            if (source.IndexOf(ResourceStrings.LookupString("", 62584)) == -1 && source.Length > 0)
            {
                // A leading slash picks one prefix; any other first character picks the other.
                if (source[0] == '/')
                    source = ResourceStrings.LookupString("", 59904) + source;
                else
                    source = ResourceStrings.LookupString("", 58799) + source;
            }

            isAppPackageUri = (String.Compare(source, 0, ResourceStrings.LookupString("", 59288), 0, ResourceStrings.LookupString("", 59288).Length, StringComparison.OrdinalIgnoreCase) == 0);
            
            storageFile = null;
            
            if (isAppPackageUri)
            {
                // Application URIs take forward slashes, and file paths take backslashes.
                source = source.Replace('\\', '/');
                storageFile = await StorageFile.GetFileFromApplicationUriAsync(new Uri(source));
            }
            else
            {
                source = source.Replace('/', '\\');
                storageFile = await StorageFile.GetFileFromPathAsync(source);
            }

            buffer = await FileIO.ReadBufferAsync(storageFile);
            reader = DataReader.FromBuffer(buffer);
            // The array is sized to the buffer's length, so ReadBytes fills it exactly.
            content = new byte[(long)buffer.Length];
            reader.ReadBytes(content);
            reader.Dispose();

            return encoding.GetString(content, 0, content.Length);
        }
    }    
}
