/*
 * Represents one MIME body part, usually an attachment. It keeps raw bytes in `unencodecontent`
 * and a lazily built transfer-encoded copy in `EncodedBytes`. Content arrives in one of three
 * ways: from an http(s) URL, from an app-package or file-system path, or from a byte array. After
 * loading, the `Name` setter rewrites the `Content-Type` and `Content-Disposition` headers. When a
 * part was parsed, only `EncodedBytes` is set, and the `UnencodeContent` getter decodes it on
 * demand according to the `Content-Transfer-Encoding` header. `Charset`, `HeaderEncoding` and
 * `ReportType` are read when `Name` or `Boundary` is set, so they must be assigned first to take
 * effect.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using Windows.Storage;
using System.Runtime.InteropServices.WindowsRuntime;


namespace CalsaFen
{
/// <summary>
/// Attachment or container part whose header values and encoded body are kept consistent by its
/// property setters; the attributes make it activatable and agile across threads.
/// </summary>
[Windows.Foundation.Metadata.ThreadingAttribute(Windows.Foundation.Metadata.ThreadingModel.Both)]
[Windows.Foundation.Metadata.MarshalingBehaviorAttribute(Windows.Foundation.Metadata.MarshalingType.Agile)]
[Windows.Foundation.Metadata.ActivatableAttribute(117637121u)]
[Windows.Foundation.Metadata.VersionAttribute(117637121u)]
internal sealed class MimePart : CalsaFen.IMimePartPtr, CalsaFen.IAttachmentClass
{
    private string path;
    private bool loadContentSucceeded;
    private CalsaFen.HeaderCollection2 headers;
    internal CalsaFen.MimePartCollection2 PartCollection;
    private string charset;
    private bool bBodyText;
    private string name;
    private string contentid;
    /// <summary>
    /// Decoded (raw) body bytes; an empty array means the part holds no raw content, or has not yet
    /// decoded `EncodedBytes`.
    /// </summary>
    private byte[] unencodecontent;
    /// <summary>
    /// Body transfer encoding used when `EncodedContent` regenerates `EncodedBytes`.
    /// </summary>
    private CalsaFen.BodyEncoding encodeflag;
    /// <summary>
    /// Header-word encoding applied to the file name when the `Name` setter writes headers.
    /// </summary>
    private CalsaFen.TransferEncoding headerEncodingFlag;
    private string boundary;
    private string reportType;
    private string source;
    /// <summary>
    /// Either a cache built from `unencodecontent` or the parsed encoded body; null means it must
    /// be rebuilt on next access.
    /// </summary>
    internal byte[] EncodedBytes;

    public MimePart()
    {
        path = "";
        headers = new CalsaFen.HeaderCollection2();
        PartCollection = new CalsaFen.MimePartCollection2();
        charset = MimeHelper.DefaultCharset();
        name = "";
        contentid = "";
        unencodecontent = new Byte[0];
        encodeflag = BodyEncoding.EncodingBase64;
        boundary = "";
        reportType = "";
        source = "";
        // Needs `headers` to exist already, so it runs after the collection is created.
        InitMimeProperties();
        encodeflag = BodyEncoding.EncodingBase64;
        // New parts default to base64, so the header is written to match `encodeflag`.
        Headers.ReplaceHeader(new HeaderItem2("Content-Transfer-Encoding", "base64"));
    }

    /// <summary>
    /// Only affects headers written after it is set, such as those from the `Name` setter.
    /// </summary>
    public CalsaFen.TransferEncoding HeaderEncoding
    {
        get
        {
            return headerEncodingFlag;
        }
        set
        {
            headerEncodingFlag = value;
        }
    }

    public CalsaFen.BodyEncoding TransferEncoding
    {
        get
        {
            return encodeflag;
        }
        set
        {
            // Parsed encoded bytes are decoded with the current header before it is rewritten.
            byte[] decoded = UnencodeContent;

            // Any value other than 8bit-no-wrap or quoted-printable, including 7bit and 8bit, ends
            // up as base64.
            switch (value)
            {
                case BodyEncoding.Encoding8bitNoWrap:
                    encodeflag = value;
                    // The header is kept but emptied rather than removed.
                    Headers.ReplaceHeader("Content-Transfer-Encoding", "");
                    break;

                case BodyEncoding.EncodingQuotedPrintable:
                    encodeflag = BodyEncoding.EncodingQuotedPrintable;
                    Headers.ReplaceHeader(new HeaderItem2("Content-Transfer-Encoding", "quoted-printable"));
                    break;

                default:
                    encodeflag = BodyEncoding.EncodingBase64;
                    Headers.ReplaceHeader(new HeaderItem2("Content-Transfer-Encoding", "base64"));
                    break;
            }

            // Only drops the cache when raw bytes exist; parsed encoded bytes were already
            // decoded above, which cleared them.
            if (unencodecontent != null && unencodecontent.Length > 0)
            {
                //invalidate original encodecontent. So in later get EncodedContent,
                //which will be regenerated according to encodeflag setting
                EncodedBytes = null;
            }
        }
    }

    public String Name
    {
        get
        {
            // Only searches when no name is cached; an empty result is searched again on every
            // call.
            if (name.Length == 0)
            {
                // Get attachment name from MIME
                int pos = headers.SearchKey("Content-Disposition");
                if (pos != -1)
                {
                    HeaderItem2 hStruct = headers[pos];
                    name = hStruct.SubValue("filename");
                }

                if (name.Length <= 0)
                {
                    pos = headers.SearchKey("Content-Type");
                    if (pos != -1)
                    {
                        HeaderItem2 hStruct = headers[pos];
                        name = hStruct.SubValue("name");
                    }

                    if (name.Length <= 0)
                    {
                        pos = headers.SearchKey("Content-Location");
                        if (pos != -1)
                        {
                            HeaderItem2 hStruct = headers[pos];
                            // Content-Location contributes its whole value; its folder part is
                            // removed below.
                            name = hStruct.SubValue(null);
                        }
                    }
                }

                if (name.Length > 0)
                {
                    name = MimeHelper.DecodeMimeHeader((ByteCursor)name, Charset);
                    // Keeps only the text after the last slash or backslash, e.g. "docs\\a.txt"
                    // becomes "a.txt".
                    int p = name.LastIndexOfAny("/\\".ToCharArray());
                    if (p != -1)
                    {
                        name = name.Substring(p + 1);
                    }
                }

                name = name.Trim(" \t\r\n".ToCharArray());
                //replace problem char
                int pos1;

                while (true)
                {
                    // Each pass replaces every occurrence of the first bad character found, so
                    // "a<b>c?.txt" becomes "a_b_c_.txt" after three passes.
                    if ((pos1 = name.IndexOfAny(@":<>?*|\/""".ToCharArray())) != -1)
                    {
                        name = name.Replace(name[pos1], '_');
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return name;
        }
        set
        {
            if (value == null)
            {
                throw new NullReferenceException();
            }

            //remove any path chars, just need filename
            char[] pchars = { '\\', '/' };
            int pos;

            // Only the file name after the last slash or backslash is kept, e.g.
            // "C:\\x\\report.pdf" gives "report.pdf".
            pos = value.LastIndexOfAny(pchars);

            if (pos == -1)
            {
                name = value.Trim();
            }
            else
            {
                name = value.Substring(pos + 1).Trim();
            }

            string mimeType = MimeHelper.GetMimeType(name);
            string enName = MimeHelper.EncodeMimeHeader(name, Charset, headerEncodingFlag);
            // Builds a folded header value whose mime type is derived from the name's extension
            // and whose quoted name parameter is encoded with `Charset` and `HeaderEncoding`.
            string cttName = $"{mimeType};{MimeHelper.FoldSeparator}name=\"{enName}\"";
            string ctdName = $"attachment;{MimeHelper.FoldSeparator}filename=\"{enName}\"";

            Headers.ReplaceHeader(new HeaderItem2("Content-Type", cttName));

            // A part with a Content-ID keeps the inline disposition written by the `ContentID`
            // setter.
            if (Headers.GetValueOfKey("Content-ID").Length == 0)
            {
                Headers.ReplaceHeader(new HeaderItem2("Content-Disposition", ctdName));
            }
        }
    }

    public string get_Path()
    {
        return path;
    }

    public string ContentID
    {
        get
        {
            return contentid;
        }
        set
        {
            if (value == null)
            {
                throw new NullReferenceException();
            }

            // An empty id is ignored and leaves the headers unchanged.
            if (value.Length == 0)
            {
                return;
            }

            // The header gets the id in angle brackets, while `contentid` keeps the bare value.
            string sid = $"<{value}>";
            Headers.ReplaceHeader(new HeaderItem2("Content-ID", sid));
            // Inline parts drop any attachment disposition, including a filename, in favour of
            // plain "inline".
            Headers.RemoveKey("Content-Disposition");
            Headers.ReplaceHeader(new HeaderItem2("Content-Disposition", "inline"));
            contentid = value;
        }
    }

    public int EncodedLength
    {
        get
        {
            if (EncodedBytes != null)
            {
                return EncodedBytes.Length;
            }
            // Reading `EncodedContent` fills `EncodedBytes` as a side effect; the returned buffer
            // itself is not needed.
            byte[] buff = EncodedContent;
            return EncodedBytes.Length;
        }
    }

    public byte[] EncodedContent
    {
        get
        {
            if (EncodedBytes != null)
            {
                return EncodedBytes;
            }

            // The charset encoding is only used to turn the quoted-printable string into bytes.
            Encoding mimeEncoding = Encoding.GetEncoding(charset);
            string sBody = "";
            switch (TransferEncoding)
            {
                case BodyEncoding.EncodingQuotedPrintable:
                    sBody = MimeHelper.EncodeQuotedPrintable(
                        unencodecontent, MimeHelper.LineLength, MimeHelper.NewLine, HeaderEncodingMode.EncodingText);
                    break;
                case BodyEncoding.Encoding8bitNoWrap:
                    // No encoding is applied, so the cache shares the raw array itself.
                    EncodedBytes = unencodecontent;
                    return EncodedBytes;
                case BodyEncoding.EncodingBase64:
                    break;
                default:
                    // Other flags, such as 7bit or 8bit left by decoding a parsed body, are
                    // converted to base64; the setter also rewrites the header.
                    TransferEncoding = BodyEncoding.EncodingBase64;
                    break;
            }

            if (TransferEncoding == BodyEncoding.EncodingBase64)
            {
                EncodedBytes = MimeHelper.EncodeBase64Lines(unencodecontent, MimeHelper.LineLength, MimeHelper.NewLine);
            }
            else
            {
                EncodedBytes = mimeEncoding.GetBytes(sBody);
            }

            return EncodedBytes;
        }
    }

    public override string ToString()
    {
        StringBuilder msgSource = new StringBuilder();
        msgSource.Append(Headers.ToString());
        msgSource.Append(MimeHelper.NewLine);
        // A blank line separates headers from body, which is read back from the cached encoded
        // bytes as UTF-8.
        msgSource.Append(Encoding.UTF8.GetString(EncodedContent, 0, EncodedContent.Length));
        return msgSource.ToString();
    }

    public Windows.Foundation.IAsyncAction LoadAsync(string fileName)
    {
        return LoadAsyncTask(fileName).AsAsyncAction();
    }

    async Task LoadAsyncTask(string fileName)
    {
        string path = fileName;
        EncodedBytes = null;
        // A case-insensitive "http" prefix also matches https URLs.
        if (String.Compare(path, 0, "http", 0, ("http").Length, StringComparison.OrdinalIgnoreCase) == 0)
        {
            await this.HttpGetAsync(path);
            this.source = path;
        }
        else
        {
            if (path.IndexOf(":") == -1 && path.Length > 0)
            {
                if (path[0] == '/')
                    path = "ms-appx://" + path;
                else
                    path = "ms-appx:///" + path;
            }

            loadContentSucceeded = false;
            // URIs with a "ms-" scheme go through the application-URI API with forward slashes;
            // everything else is a file-system path with backslashes.
            bool isModern = String.Compare(path, 0, "ms-", 0, ("ms-").Length, StringComparison.OrdinalIgnoreCase) == 0;
            StorageFile file = null;
            if (isModern)
            {
                path = path.Replace('\\', '/');
                file = await StorageFile.GetFileFromApplicationUriAsync(new Uri(path));
            }
            else
            {
                path = path.Replace('/', '\\');
                file = await StorageFile.GetFileFromPathAsync(path);
            }

            IBuffer buffer = await FileIO.ReadBufferAsync(file);
            DataReader fileReader = DataReader.FromBuffer(buffer);
            // The buffer length is cast to int, so the whole file is read into one array.
            unencodecontent = new byte[(int)buffer.Length];
            fileReader.ReadBytes(unencodecontent);
            fileReader.Dispose();

            loadContentSucceeded = true;
            // Setting `Name` from the full path lets the setter strip folders and write the type
            // and disposition headers.
            Name = path;
        }

        // Records the converted path (the ms-appx or backslash form), not the caller's original
        // string.
        this.path = path;
        source = path;
    }

    public void Load(string fileName, [ReadOnlyArray()] byte[] content)
    {
        EncodedBytes = null;
        loadContentSucceeded = false;
        // Copies the caller's array so later changes to it do not alter this part.
        unencodecontent = new byte[content.Length];
        System.Buffer.BlockCopy(content, 0, unencodecontent, 0, content.Length);
        loadContentSucceeded = true;

        // `Name` is assigned after the content so its setter sees the loaded part.
        Name = fileName;
        path = fileName;
        source = fileName;
    }

    async Task HttpGetAsync(string url)
    {
        loadContentSucceeded = false;
        // The entire response body is buffered in memory before `EncodedBytes` is cleared.
        WebResponse rep = await WebRequest.Create(url).GetResponseAsync();
        Stream reader = rep.GetResponseStream();
        byte [] content = await MimePart.ReadStreamAsync(reader, 0);
        unencodecontent = content;
        EncodedBytes = null;
        reader.Dispose();

        Name = url;
        path = url;
    }

    internal static async Task<byte[]> ReadStreamAsync(Stream stream, Int32 initialSize)
    {
        // Buffers the whole stream; `initialSize` of zero or less defaults to 16384, giving a
        // first buffer of 24577 bytes.
        Int32 bufferSize = 8192;

        if (initialSize <= 0)
        {
            initialSize = bufferSize * 2;
        }

        Int32 size = initialSize + bufferSize;
        byte[] buff = new byte[size + 1];
        int pos = 0;
        int cnt;
        // Each read asks for at most 8192 bytes at `pos`; the growth check below keeps `pos +
        // 8192` below `size`, so every read fits.
        while ((cnt = await stream.ReadAsync(buff, pos, bufferSize)) > 0)
        {
            pos += cnt;
            // Example: with `size` 24576, growth happens once `pos` reaches 16384, and `size`
            // becomes 24576*2+8192 = 57344.
            if (size <= bufferSize + pos)
            {
                if (size < 1048576)
                    size = size * 2 + bufferSize;
                else
                    size = size + 1048576 + bufferSize;

                byte[] newBuff = new byte[size];

                Buffer.BlockCopy(buff, 0, newBuff, 0, pos);
                buff = newBuff;
            }
        }

        // Returns an array of exactly the bytes read; an empty stream yields a zero-length array.
        byte[] newContent = new byte[pos];
        System.Buffer.BlockCopy(buff, 0, newContent, 0, pos);

        return newContent;
    }

    public bool IsBodyText
    {
        get
        {
            return false;
        }
        set
        {
            //This is just for internal
            bBodyText = value;
        }
    }

    /// <summary>
    /// Get or set charset of attachment text
    /// </summary> 
    public string Charset
    {
        get
        {
            return charset;
        }
        set
        {
            if (value == null)
            {
                throw new System.ArgumentNullException("Charset");
            }

            //validate charset
            Encoding.GetEncoding(value);
            charset = value.ToLower();
        }
    }

    /// <summary>
    /// Seeds the five content headers with empty values so each key exists from construction in
    /// this order.
    /// </summary>
    private void InitMimeProperties()
    {
        HeaderItem2 hst;

        hst = new HeaderItem2("Content-Type", "");
        Headers.Add(hst);

        hst = new HeaderItem2("Content-Transfer-Encoding", "");
        Headers.Add(hst);

        hst = new HeaderItem2("Content-Disposition", "");
        Headers.Add(hst);

        hst = new HeaderItem2("Content-ID", "");
        Headers.Add(hst);

        hst = new HeaderItem2("Content-Location", "");
        Headers.Add(hst);
    }

    /// <summary>
    ///	   The headers of this MIME part, as a HeaderCollection2
    /// </summary>
    public HeaderCollection2 Headers
    {
        get
        {
            return headers;
        }
    }

    /// <summary>
    /// Sub MIME parts of Current MIME
    /// </summary>
    public MimePartCollection2 MimeParts
    {
        get
        {
            return PartCollection;
        }
    }

    /// <summary>
    /// Location the content was loaded from, recorded in the same converted form as `path`.
    /// </summary>
    public string Source
    {
        get
        {
            return source;
        }
    }

    public byte[] UnencodeContent
    {
        get
        {
            // Decodes lazily, only when no raw bytes exist but an encoded body does.
            if ((unencodecontent == null || unencodecontent.Length == 0) && EncodedBytes != null)
            {
                string encodingName = Headers.GetValueOfKey("Content-Transfer-Encoding").Trim();
                // Prefix, case-insensitive match, so values carrying trailing text still count as
                // base64.
                if (string.Compare(encodingName, 0, "base64", 0, "base64".Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    encodeflag = BodyEncoding.EncodingBase64;
                    byte [] outbuf = null;
                    // The first call's return value sizes the output buffer, and the second call
                    // fills it.
                    outbuf = new byte[MimeHelper.DecodeBase64Bytes(EncodedBytes, ref outbuf)];
                    MimeHelper.DecodeBase64Bytes(EncodedBytes, ref outbuf);
                    unencodecontent = outbuf;
                }
                else if (string.Compare(encodingName, 0, "quoted-printable", 0, ("quoted-printable").Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    encodeflag = BodyEncoding.EncodingQuotedPrintable;
                    byte[] outbuf = null;
                    outbuf = new byte[MimeHelper.DecodeQuotedPrintable(EncodedBytes, ref outbuf)];
                    MimeHelper.DecodeQuotedPrintable(EncodedBytes, ref outbuf);
                    unencodecontent = outbuf;
                }
                else if (string.Compare(encodingName, 0, "7bit", 0, ("7bit").Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    encodeflag = BodyEncoding.Encoding7bit;
                    unencodecontent = EncodedBytes;
                }
                else
                {
                    encodeflag = BodyEncoding.Encoding8bit;
                    unencodecontent = EncodedBytes;
                }
                // Clearing the encoded bytes makes `EncodedContent` regenerate them from the
                // decoded bytes using `encodeflag`.
                EncodedBytes = null;
            }            

            return unencodecontent;
        }
        set
        {
            // The cache is dropped before the null check, so even a failed assignment discards it.
            EncodedBytes = null;

            if (value == null)
            {
                throw new NullReferenceException();
            }

            unencodecontent = new byte[value.Length];
            System.Buffer.BlockCopy(value, 0, unencodecontent, 0, value.Length);
        }
    }


    /// <summary>
    /// Get last sub mime report type
    /// </summary> 
    public string ReportType
    {
        get
        {
            return reportType;
        }
        set
        {
            reportType = value;
        }
    }

    public string Boundary
    {
        get
        {
            return boundary;
        }
        set
        {
            if (value == null)
            {
                throw new NullReferenceException();
            }

            boundary = value;
            // Starts from multipart/mixed, or multipart/report when a report type is set, and
            // refines it from the sub-parts below.
            string msgMainType = "multipart/mixed";
            reportType = reportType.Trim();
            if (reportType.Length > 0)
            {
                msgMainType = string.Format("multipart/report;\r\n\treport-type={0}", reportType);
            }

            int p = 0;
            int count = MimeParts.Count;

            // With no sub-parts, the boundary is stored but Content-Type is left untouched.
            if (count == 0)
            {
                return;
            }

            for (p = 0; p < count; p++)
            {
                IMimePartPtr mpobj = MimeParts[p];
                string contentType = mpobj.Headers.GetValueOfKey("Content-Type").ToLower();

                // The first signature part or Content-ID part decides the type and stops the scan.
                if (contentType.IndexOf("application/x-pkcs7-signature") != -1)
                {
                    msgMainType = "multipart/signed;\r\n\tprotocol=\"application/x-pkcs7-signature\";\r\n\tmicalg=SHA1";
                    break;
                }
                else if (mpobj.Headers.GetValueOfKey("Content-ID").Trim().Length > 0)
                {
                    msgMainType = "multipart/related";
                    break;
                }
                else if (contentType.IndexOf("text/plain") != -1 && p < count - 1)
                {
                    //if next part is html or calendar part, then the message is alternative mime
                    for (int n = p + 1; n < count; n++)
                    {
                        string nextContentType = MimeParts[n].Headers.GetValueOfKey("Content-Type").ToLower();
                        if (nextContentType.IndexOf("text/html") != -1 || nextContentType.IndexOf("text/calendar") != -1)
                        {
                            msgMainType = "multipart/alternative";
                            break;
                        }
                    }
                }
                else if (contentType.IndexOf("text/html") != -1 && p < count - 1)
                {
                    //if next part is calendar part, then the message is alternative mime
                    for (int n = p + 1; n < count; n++)
                    {
                        string nextContentType = MimeParts[n].Headers.GetValueOfKey("Content-Type").ToLower();
                        if (nextContentType.IndexOf("text/calendar") != -1)
                        {
                            msgMainType = "multipart/alternative";
                            break;
                        }
                    }
                }

                // Alternative ends the scan, so for parts [text/plain, text/html, image with
                // Content-ID] the result is alternative, not related.
                if (String.Compare(msgMainType, "multipart/alternative", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    break;
                }
            }

            // The boundary is written quoted, after a fold separator.
            string ctMime = string.Format("{0};{1}boundary=\"{2}\"", msgMainType, MimeHelper.FoldSeparator, boundary);
            Headers.ReplaceHeader(new HeaderItem2("Content-Type", ctMime));
        }
    }

    public Windows.Foundation.IAsyncAction SaveAsAsync(string fileName, bool bOverwrite)
    {
        // The cancellation token is not passed on.
        return AsyncInfo.Run(token => WriteContentFileAsync(fileName, bOverwrite));
    }

    async Task WriteContentFileAsync(string fileName, bool bOverwrite)
    {
        string path = fileName;

        // Splits at the last slash or backslash; a name with no separator makes `Substring` throw.
        int pos = path.LastIndexOfAny("\\/".ToCharArray());
        string folder = path.Substring(0, pos);
        string fname = path.Substring(pos + 1);


        StorageFolder folderObj = await StorageFolder.GetFolderFromPathAsync(folder);

        // Without overwrite, an existing file makes creation fail.
        StorageFile file = await folderObj.CreateFileAsync(fname, 
            (bOverwrite ? CreationCollisionOption.ReplaceExisting : CreationCollisionOption.FailIfExists));


        var fileStream = await file.OpenStreamForWriteAsync();
        // Writes the decoded bytes, decoding a parsed body first if needed, rather than the
        // transfer-encoded form.
        byte[] content = UnencodeContent;
        fileStream.Write(content, 0, content.Length);
        fileStream.Dispose();
    }
}
}
