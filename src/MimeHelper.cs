using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace CalsaFen
{
    /// <summary>
    /// The MIME codec the message, part, header, address and client classes call: line breaks,
    /// base64, quoted-printable, uuencode, RFC 2047 header words, header and parameter lookup in raw
    /// text, content types and Message-IDs. Folder 004 calls it Base64Helper and folder 008
    /// MimeCodec; their callers use these members.
    /// </summary>
    internal static class MimeHelper
    {
        /// <summary>Line break of every generated line.</summary>
        internal const string NewLine = "\r\n";

        /// <summary>Break plus tab, used to continue a header on the next line.</summary>
        internal const string FoldSeparator = "\r\n\t";

        /// <summary>Longest encoded line, not counting the line break.</summary>
        internal const int LineLength = 76;

        private const string Base64Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

        internal static string DefaultCharset()
        {
            return "utf-8";
        }

        internal static string GetLocalDomain()
        {
            return Dns.GetHostName();
        }

        internal static string GetTransferEncodingName(BodyEncoding encoding)
        {
            switch (encoding)
            {
                case BodyEncoding.EncodingQuotedPrintable:
                    return "quoted-printable";
                case BodyEncoding.EncodingBase64:
                    return "base64";
                case BodyEncoding.Encoding7bit:
                    return "7bit";
                default:
                    return "8bit";
            }
        }

        #region base64, quoted-printable, uuencode

        /// <summary>
        /// Base64 lines of at most lineLength characters, separated (not ended) by newLine.
        /// </summary>
        internal static byte[] EncodeBase64Lines(byte[] data, int lineLength, string newLine)
        {
            string encoded = Convert.ToBase64String(data);
            StringBuilder builder = new StringBuilder(encoded.Length + encoded.Length / lineLength * newLine.Length);
            for (int i = 0; i < encoded.Length; i += lineLength)
            {
                if (i > 0)
                {
                    builder.Append(newLine);
                }
                builder.Append(encoded, i, Math.Min(lineLength, encoded.Length - i));
            }
            return Encoding.ASCII.GetBytes(builder.ToString());
        }

        /// <summary>
        /// Decodes base64 text, skipping every byte outside the alphabet. With a null output it only
        /// counts; otherwise output must hold the count. Returns the decoded length.
        /// </summary>
        internal static int DecodeBase64Bytes(byte[] source, ref byte[] output)
        {
            StringBuilder clean = new StringBuilder(source.Length);
            foreach (byte b in source)
            {
                if (b == '=')
                {
                    break;
                }
                if (b < 128 && Base64Chars.IndexOf((char)b) != -1)
                {
                    clean.Append((char)b);
                }
            }
            // A single character left over carries no whole byte.
            if (clean.Length % 4 == 1)
            {
                clean.Length--;
            }
            while (clean.Length % 4 != 0)
            {
                clean.Append('=');
            }
            byte[] decoded = Convert.FromBase64String(clean.ToString());
            if (output != null)
            {
                Array.Copy(decoded, output, decoded.Length);
            }
            return decoded.Length;
        }

        /// <summary>
        /// Quoted-printable text. For text, line breaks in the data stay breaks; binary data has its
        /// CR and LF escaped; header text writes spaces as "_" and has no soft breaks. Other lines
        /// longer than lineLength get a soft break "=" + newLine.
        /// </summary>
        internal static string EncodeQuotedPrintable(byte[] data, int lineLength, string newLine, HeaderEncodingMode kind)
        {
            StringBuilder builder = new StringBuilder(data.Length * 3 / 2);
            int lineStart = 0;
            for (int i = 0; i < data.Length; i++)
            {
                byte b = data[i];
                if (kind == HeaderEncodingMode.EncodingText && b == '\r' && i + 1 < data.Length && data[i + 1] == '\n')
                {
                    builder.Append(newLine);
                    lineStart = builder.Length;
                    i++;
                    continue;
                }

                string token;
                bool lineEnds = i + 1 == data.Length || (data[i + 1] == '\r' && kind == HeaderEncodingMode.EncodingText);
                if (kind == HeaderEncodingMode.EncodingHeader)
                {
                    if (b == ' ')
                        token = "_";
                    else if (b > 32 && b < 127 && b != '=' && b != '?' && b != '_' && b != '"')
                        token = ((char)b).ToString();
                    else
                        token = "=" + b.ToString("X2");
                    builder.Append(token);
                    continue;
                }

                if ((b == ' ' || b == '\t') && !lineEnds)
                    token = ((char)b).ToString();
                else if (b > 32 && b < 127 && b != '=')
                    token = ((char)b).ToString();
                else
                    token = "=" + b.ToString("X2");

                if (builder.Length - lineStart + token.Length > lineLength - 1)
                {
                    builder.Append('=');
                    builder.Append(newLine);
                    lineStart = builder.Length;
                }
                builder.Append(token);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Decodes quoted-printable: "=XX" escapes, soft breaks removed, "_" kept as is. An "="
        /// that starts no escape stays. Counts only when output is null, like DecodeBase64Bytes.
        /// </summary>
        internal static int DecodeQuotedPrintable(byte[] source, ref byte[] output)
        {
            MemoryStream decoded = new MemoryStream(source.Length);
            for (int i = 0; i < source.Length; i++)
            {
                byte b = source[i];
                if (b == '=')
                {
                    if (i + 2 < source.Length && source[i + 1] == '\r' && source[i + 2] == '\n')
                    {
                        i += 2;
                        continue;
                    }
                    if (i + 1 < source.Length && source[i + 1] == '\n')
                    {
                        i += 1;
                        continue;
                    }
                    int high, low;
                    if (i + 2 < source.Length && (high = HexValue(source[i + 1])) >= 0 && (low = HexValue(source[i + 2])) >= 0)
                    {
                        decoded.WriteByte((byte)(high * 16 + low));
                        i += 2;
                        continue;
                    }
                }
                decoded.WriteByte(b);
            }
            if (output != null)
            {
                Array.Copy(decoded.GetBuffer(), output, (int)decoded.Length);
            }
            return (int)decoded.Length;
        }

        private static int HexValue(byte b)
        {
            if (b >= '0' && b <= '9') return b - '0';
            if (b >= 'A' && b <= 'F') return b - 'A' + 10;
            if (b >= 'a' && b <= 'f') return b - 'a' + 10;
            return -1;
        }

        /// <summary>
        /// Decodes the uuencoded lines in buffer[offset, offset + length), the lines between the
        /// "begin" and "end" lines. Counts only when output is null.
        /// </summary>
        internal static int DecodeUU(byte[] buffer, int offset, int length, ref byte[] output)
        {
            MemoryStream decoded = new MemoryStream();
            int end = offset + length;
            int pos = offset;
            while (pos < end)
            {
                int lineEnd = pos;
                while (lineEnd < end && buffer[lineEnd] != '\r' && buffer[lineEnd] != '\n') lineEnd++;
                if (lineEnd > pos)
                {
                    int count = (buffer[pos] - 32) & 63;
                    int written = 0;
                    for (int i = pos + 1; i + 3 < lineEnd + 1 && written < count; i += 4)
                    {
                        int c0 = Uu(buffer, i, lineEnd), c1 = Uu(buffer, i + 1, lineEnd), c2 = Uu(buffer, i + 2, lineEnd), c3 = Uu(buffer, i + 3, lineEnd);
                        byte[] group = { (byte)(c0 << 2 | c1 >> 4), (byte)(c1 << 4 | c2 >> 2), (byte)(c2 << 6 | c3) };
                        for (int k = 0; k < 3 && written < count; k++, written++)
                        {
                            decoded.WriteByte(group[k]);
                        }
                    }
                }
                pos = lineEnd;
                while (pos < end && (buffer[pos] == '\r' || buffer[pos] == '\n')) pos++;
            }
            if (output != null)
            {
                Array.Copy(decoded.GetBuffer(), output, (int)decoded.Length);
            }
            return (int)decoded.Length;
        }

        private static int Uu(byte[] buffer, int i, int lineEnd)
        {
            return i < lineEnd ? (buffer[i] - 32) & 63 : 0;
        }

        /// <summary>
        /// Breaks lines longer than lineLength, after the last space that fits or else at
        /// lineLength. Existing line breaks are kept and written as newLine.
        /// </summary>
        internal static string FoldString(string text, int lineLength, string newLine)
        {
            StringBuilder builder = new StringBuilder(text.Length + 16);
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            for (int n = 0; n < lines.Length; n++)
            {
                if (n > 0)
                {
                    builder.Append(newLine);
                }
                string line = lines[n];
                while (line.Length > lineLength)
                {
                    int cut = line.LastIndexOf(' ', lineLength - 1, lineLength);
                    cut = (cut > 0) ? cut + 1 : lineLength;
                    builder.Append(line, 0, cut);
                    builder.Append(newLine);
                    line = line.Substring(cut);
                }
                builder.Append(line);
            }
            return builder.ToString();
        }

        #endregion

        #region header words

        /// <summary>
        /// RFC 2047 encoded words for a header text in charset. EncodingNone, or Auto on pure
        /// ASCII text, leaves the text as it is; Auto otherwise uses base64. Long text is split into
        /// several words joined by FoldSeparator.
        /// </summary>
        internal static string EncodeMimeHeader(string text, string charset, TransferEncoding encoding)
        {
            if (encoding == TransferEncoding.EncodingNone || text.Length == 0)
            {
                return text;
            }
            if (encoding == TransferEncoding.EncodingAuto)
            {
                bool ascii = true;
                foreach (char c in text)
                {
                    if (c > 126 || (c < 32 && c != '\t')) { ascii = false; break; }
                }
                if (ascii)
                {
                    return text;
                }
                encoding = TransferEncoding.EncodingBase64;
            }

            Encoding coder = Encoding.GetEncoding(charset);
            string prefix = "=?" + charset + (encoding == TransferEncoding.EncodingBase64 ? "?B?" : "?Q?");
            StringBuilder builder = new StringBuilder();
            int start = 0;
            while (start < text.Length)
            {
                // Take as many characters as fit in one 75-character word, never splitting a
                // surrogate pair.
                int take = text.Length - start;
                string word;
                while (true)
                {
                    if (take > 1 && char.IsHighSurrogate(text[start + take - 1])) take--;
                    word = EncodeWord(coder.GetBytes(text.Substring(start, take)), encoding);
                    if (prefix.Length + word.Length + 2 <= 75 || take == 1) break;
                    take = Math.Max(1, take * 3 / 4);
                }
                if (builder.Length > 0)
                {
                    builder.Append(FoldSeparator);
                }
                builder.Append(prefix).Append(word).Append("?=");
                start += take;
            }
            return builder.ToString();
        }

        private static string EncodeWord(byte[] data, TransferEncoding encoding)
        {
            if (encoding == TransferEncoding.EncodingBase64)
            {
                return Convert.ToBase64String(data);
            }
            return EncodeQuotedPrintable(data, int.MaxValue, NewLine, HeaderEncodingMode.EncodingHeader);
        }

        /// <summary>
        /// Decodes the RFC 2047 encoded words in a header text; other bytes are read in charset
        /// (UTF-8 when charset is unknown). White space between two encoded words is dropped.
        /// </summary>
        internal static string DecodeMimeHeader(ByteCursor text, string charset)
        {
            if (text.IsNull())
            {
                return "";
            }
            string raw = DecodeBytes(text.TakeRemainingBytes(), charset);
            StringBuilder builder = new StringBuilder(raw.Length);
            int pos = 0;
            bool lastWasWord = false;
            while (pos < raw.Length)
            {
                int begin = raw.IndexOf("=?", pos, StringComparison.Ordinal);
                int q1 = begin < 0 ? -1 : raw.IndexOf('?', begin + 2);
                int q2 = q1 < 0 || q1 + 2 >= raw.Length ? -1 : (raw[q1 + 2] == '?' ? q1 + 2 : -1);
                int close = q2 < 0 ? -1 : raw.IndexOf("?=", q2 + 1, StringComparison.Ordinal);
                if (close < 0)
                {
                    builder.Append(raw, pos, raw.Length - pos);
                    break;
                }
                string between = raw.Substring(pos, begin - pos);
                if (!(lastWasWord && between.Trim().Length == 0))
                {
                    builder.Append(between);
                }
                string wordCharset = raw.Substring(begin + 2, q1 - begin - 2);
                int star = wordCharset.IndexOf('*');
                if (star != -1)
                {
                    wordCharset = wordCharset.Substring(0, star);
                }
                char method = char.ToUpperInvariant(raw[q1 + 1]);
                byte[] payload = Encoding.ASCII.GetBytes(raw.Substring(q2 + 1, close - q2 - 1));
                byte[] decoded = null;
                if (method == 'B')
                {
                    decoded = new byte[DecodeBase64Bytes(payload, ref decoded)];
                    DecodeBase64Bytes(payload, ref decoded);
                }
                else
                {
                    for (int i = 0; i < payload.Length; i++)
                    {
                        if (payload[i] == '_') payload[i] = (byte)' ';
                    }
                    decoded = new byte[DecodeQuotedPrintable(payload, ref decoded)];
                    DecodeQuotedPrintable(payload, ref decoded);
                }
                builder.Append(DecodeBytes(decoded, wordCharset));
                lastWasWord = true;
                pos = close + 2;
            }
            return builder.ToString();
        }

        private static string DecodeBytes(byte[] data, string charset)
        {
            Encoding coder;
            try
            {
                coder = Encoding.GetEncoding(charset);
            }
            catch (ArgumentException)
            {
                coder = Encoding.UTF8;
            }
            return coder.GetString(data);
        }

        #endregion

        #region header lookup

        /// <summary>
        /// Finds the header "name:" in the header block that starts at data (up to the first blank
        /// line). value gets its unfolded, trimmed text; start and end get the offsets from data of
        /// the header's first byte and of the byte after its last line break.
        /// </summary>
        internal static bool ParseNamedHeader(ByteCursor data, string name, ref string value, ref int start, ref int end)
        {
            byte[] buffer = data.Bytes;
            if (buffer == null)
            {
                return false;
            }
            int origin = data.Offset;
            int pos = origin;
            while (pos < buffer.Length)
            {
                int lineEnd = pos;
                while (lineEnd < buffer.Length && buffer[lineEnd] != '\n') lineEnd++;
                int contentEnd = (lineEnd > pos && buffer[lineEnd - 1] == '\r') ? lineEnd - 1 : lineEnd;
                if (contentEnd == pos)
                {
                    return false;
                }
                int next = Math.Min(lineEnd + 1, buffer.Length);
                if (MatchesName(buffer, pos, contentEnd, name))
                {
                    StringBuilder text = new StringBuilder();
                    int colon = Array.IndexOf(buffer, (byte)':', pos, contentEnd - pos);
                    text.Append(Encoding.UTF8.GetString(buffer, colon + 1, contentEnd - colon - 1));
                    // Continuation lines start with a space or a tab.
                    while (next < buffer.Length && (buffer[next] == ' ' || buffer[next] == '\t'))
                    {
                        int foldEnd = next;
                        while (foldEnd < buffer.Length && buffer[foldEnd] != '\n') foldEnd++;
                        int foldContent = (foldEnd > next && buffer[foldEnd - 1] == '\r') ? foldEnd - 1 : foldEnd;
                        text.Append(Encoding.UTF8.GetString(buffer, next, foldContent - next));
                        next = Math.Min(foldEnd + 1, buffer.Length);
                    }
                    value = text.ToString().Trim();
                    start = pos - origin;
                    end = next - origin;
                    return true;
                }
                pos = next;
            }
            return false;
        }

        private static bool MatchesName(byte[] buffer, int pos, int lineEnd, string name)
        {
            if (lineEnd - pos <= name.Length)
            {
                return false;
            }
            for (int i = 0; i < name.Length; i++)
            {
                if (char.ToLowerInvariant((char)buffer[pos + i]) != char.ToLowerInvariant(name[i]))
                {
                    return false;
                }
            }
            int p = pos + name.Length;
            while (p < lineEnd && (buffer[p] == ' ' || buffer[p] == '\t')) p++;
            return p < lineEnd && buffer[p] == ':';
        }

        /// <summary>The main value of a header: the text before the first ";" outside quotes.</summary>
        internal static bool ParseFieldValue(ByteCursor headerValue, ref string value)
        {
            string text = headerValue.IsNull() ? "" : headerValue.ToString();
            value = text.Substring(0, IndexOutsideQuotes(text, ';', 0)).Trim();
            return value.Length > 0;
        }

        /// <summary>
        /// The value of the parameter "name=value" (quoted or not) of a header such as
        /// Content-Type; the name is matched ignoring case.
        /// </summary>
        internal static bool ParseParameter(ByteCursor headerValue, string name, ref string value)
        {
            string text = headerValue.IsNull() ? "" : headerValue.ToString();
            int pos = IndexOutsideQuotes(text, ';', 0);
            while (pos < text.Length)
            {
                int next = IndexOutsideQuotes(text, ';', pos + 1);
                string part = text.Substring(pos + 1, next - pos - 1);
                int eq = part.IndexOf('=');
                if (eq > 0 && string.Compare(part.Substring(0, eq).Trim(), name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    value = part.Substring(eq + 1).Trim().Trim('"');
                    return true;
                }
                pos = next;
            }
            return false;
        }

        private static int IndexOutsideQuotes(string text, char c, int start)
        {
            bool quoted = false;
            for (int i = start; i < text.Length; i++)
            {
                if (text[i] == '"') quoted = !quoted;
                else if (text[i] == c && !quoted) return i;
            }
            return text.Length;
        }

        #endregion

        #region names, ids and files

        /// <summary>Content type by file extension; application/octet-stream when unknown.</summary>
        internal static string GetMimeType(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".txt": case ".log": return "text/plain";
                case ".htm": case ".html": return "text/html";
                case ".css": return "text/css";
                case ".xml": return "text/xml";
                case ".csv": return "text/csv";
                case ".ics": return "text/calendar";
                case ".eml": return "message/rfc822";
                case ".gif": return "image/gif";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".bmp": return "image/bmp";
                case ".svg": return "image/svg+xml";
                case ".pdf": return "application/pdf";
                case ".zip": return "application/zip";
                case ".json": return "application/json";
                case ".doc": return "application/msword";
                case ".docx": return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case ".xls": return "application/vnd.ms-excel";
                case ".xlsx": return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                case ".p7s": return "application/x-pkcs7-signature";
                default: return "application/octet-stream";
            }
        }

        /// <summary>
        /// "&lt;unique@domain&gt;": the domain is the text after the last "@" of domainOrAddress,
        /// or the local host name when it is empty; ticks and seed make the unique part.
        /// </summary>
        internal static string GenerateMessageId(string domainOrAddress, ReplyQuoteStyle style, long ticks, int seed)
        {
            string domain = domainOrAddress.Substring(domainOrAddress.LastIndexOf('@') + 1);
            if (domain.Length == 0)
            {
                domain = GetLocalDomain();
            }
            return string.Format("<{0:x15}.{1:x4}{2}@{3}>", ticks, seed, (int)style, domain);
        }

        /// <summary>The file name alone, with the characters a file name can't hold replaced by "_".</summary>
        internal static string CheckFileSecurity(string fileName)
        {
            string name = fileName.Replace('\\', '/');
            name = name.Substring(name.LastIndexOf('/') + 1);
            foreach (char c in "<>:\"|?*")
            {
                name = name.Replace(c, '_');
            }
            return name;
        }

        /// <summary>
        /// path resolved against baseFolder (a folder or an http(s) address); an absolute path or
        /// address is returned as it is.
        /// </summary>
        internal static string CombinePath(string path, string baseFolder)
        {
            Uri absolute;
            if (Uri.TryCreate(path, UriKind.Absolute, out absolute) || baseFolder.Length == 0)
            {
                return path;
            }
            if (baseFolder.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                return new Uri(new Uri(baseFolder.EndsWith("/") ? baseFolder : baseFolder + "/"), path).ToString();
            }
            return Path.Combine(baseFolder.Replace('\\', '/'), path.Replace('\\', '/'));
        }

        /// <summary>The text of a local file or an http(s) address, decoded with encoding.</summary>
        internal static async Task<string> DownloadTextAsync(string fileName, Encoding encoding)
        {
            byte[] data;
            if (fileName.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || fileName.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                using (HttpClient client = new HttpClient())
                {
                    data = await client.GetByteArrayAsync(fileName);
                }
            }
            else
            {
                data = await File.ReadAllBytesAsync(fileName.Replace('\\', '/'));
            }
            return encoding.GetString(data);
        }

        #endregion
    }
}
