/*
 * Provides the static text-encoding helpers that ContentLoader uses to build mail content. It
 * picks a host name for message ids, wraps header text in RFC 2047 encoded words (Base64 or
 * quoted-printable), and wraps long text at break characters. It also Base64-encodes byte arrays
 * with line breaks, maps file extensions to MIME types, and walks raw header bytes with ByteCursor
 * to pull out fields, named headers and semicolon-separated parameters. The encoders read the
 * static LineBreak, LineLength and Base64Alphabet fields declared in the other part of the class,
 * and none of these methods set them. Base64 output is built in two passes: a null buffer first
 * measures the length, then an array of exactly that size is filled.
 */
using System;
using System.Text;

namespace CalsaFen
{
    internal partial class ContentLoader
    {
        /// <summary>
        /// Returns the first host name whose display name contains ".local", or else the display
        /// name of the first entry. An empty host list gives the empty string. Example: names "PC"
        /// then "PC.local" give "PC.local"; names "PC" then "PC.lan" give "PC".
        /// </summary>
        public static string GetLocalDomain()
        {
            string domain = "";
            var hostnames = Windows.Networking.Connectivity.NetworkInformation.GetHostNames();
            int nHostNums = hostnames.Count;
            for (int i = 0; i < nHostNums; i++)
            {
                // The first entry is stored as the fallback before the match test, so a result
                // exists even when no later name contains ".local".
                if (i == 0)
                {
                    domain = hostnames[0].DisplayName;
                }
                string dispName = hostnames[i].DisplayName;
                if (dispName.Contains(".local"))
                {
                    domain = dispName;
                    break;
                }
            }
            return domain;
        }
        /// <summary>
        /// Builds "ticks.index.domain". The cast keeps only the low 32 bits of DateTime.Now.Ticks,
        /// written in lowercase hex, and index is also lowercase hex, so index 26 becomes "1a". The
        /// style argument is not read.
        /// </summary>
        public static string BuildMessageId(string domain, MailStyle style, int index)
        {
            return String.Format("{0:x}.{1}.{2}", (UInt32)DateTime.Now.Ticks, index.ToString("x"), domain);
        }
        /// <summary>
        /// Text that already contains "=?" is returned unchanged, so an existing encoded word is
        /// not wrapped a second time. Otherwise the text is placed in the word as given; its bytes
        /// are not converted here.
        /// </summary>
        public static string BuildEncodedWord(string text, string charset)
        {
            int mark = text.IndexOf("=?");
            char[] charsArray;
            if (mark != -1)
            {
                return text;
            }
            // The same whitespace set is used to trim the end of the charset name, to test the
            // text's first character, and to trim the start of the text.
            charsArray = "\t\t\r\n ".ToCharArray();
            string newCharSet = charset.TrimEnd(charsArray);
            // This branch runs only when the text begins with whitespace. In that case a charset
            // starting with "utf-8" or "iso-" is also cut at its first whitespace after that
            // prefix.
            if (text.IndexOfAny(charsArray) == 0)
            {
                if (string.Compare(newCharSet, 0, "utf-8", 0, "utf-8".Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    int idx = newCharSet.IndexOfAny(charsArray, "utf-8".Length);
                    if (idx != -1)
                    {
                        newCharSet = newCharSet.Substring(0, idx);
                    }
                }
                else if (string.Compare(newCharSet, 0, "iso-", 0, "iso-".Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    int idx = newCharSet.IndexOfAny(charsArray, "iso-".Length);
                    if (idx != -1)
                    {
                        newCharSet = newCharSet.Substring(0, idx);
                    }
                }
            }
            charset = newCharSet;
            // Leading whitespace is dropped from the text whether or not the branch above ran.
            string trimmedText = text.TrimStart(charsArray);
            // The Q marker is used unless the charset contains a slash, which selects B. Example:
            // charset "utf-8 " and text "abc" give "=?utf-8?Q?abc?=".
            if (charset.IndexOf("/") == -1)
            {
                return String.Format("=?{0}?Q?{1}?=", charset, trimmedText);
            }
            return String.Format("=?{0}?B?{1}?=", charset, trimmedText);
        }
        /// <summary>
        /// Maps a BodyEncoding value to its Content-Transfer-Encoding token. Both 8-bit variants
        /// map to "8bit", and any value without its own case falls to "7bit" through the shared
        /// default label.
        /// </summary>
        public static string GetTransferEncodingName(BodyEncoding transferEncoding)
        {
            string _transferring = "";
            switch (transferEncoding)
            {
                case BodyEncoding.Encoding7bit:
                default:
                    _transferring = "7bit";
                    break;
                case BodyEncoding.EncodingBase64:
                    _transferring = "Base64";
                    break;
                case BodyEncoding.EncodingQuotedPrintable:
                    _transferring = "quoted-printable";
                    break;
                case BodyEncoding.Encoding8bit:
                    _transferring = "8bit";
                    break;
                case BodyEncoding.Encoding8bitNoWrap:
                    _transferring = "8bit";
                    break;
            }

            return _transferring;
        }
        /// <summary>
        /// Decides whether a byte must be escaped in quoted-printable output. All three rule sets
        /// escape '=' and bytes above 126, and all of them let the space (32) through. Example: tab
        /// (9) passes the default and the body rules but is escaped under the header rule.
        /// </summary>
        protected static bool NeedsEncoding(byte value, ContentEncodingKind kind)
        {
            // The enum's zero value keeps CR, LF and tab, so existing line ends and tabs pass
            // through unescaped.
            if (kind == default(ContentEncodingKind))
            {
                if (value == '=' || value > 126)
                    return true;
                if (value < 32 && value != 13 && value != 10 && value != 9)
                    return true;
                return false;
            }

            switch (kind)
            {
                // Header rules escape every control byte, including CR, LF and tab, because an
                // encoded word has to stay on one line.
                case ContentEncodingKind.EncodingHeader:
                    if (value == '=' || value > 126 || value < 32)
                        return true;
                    break;
                default:
                    if (value == '=')
                        return true;
                    if (value > 126)
                        return true;
                    // Any other kind lets tab through but escapes CR and LF.
                    if (value < 32)
                    {
                        if (value != '\t')
                        {
                            return true;
                        }
                        return false;
                    }

                    break;
            }

            return false;
        }
        /// <summary>
        /// Encodes header text as encoded words. Passing the enum's zero value as mode lets
        /// RequiresEncoding decide between Base64 and no encoding. Any other mode is used as given.
        /// With no encoding the text is returned unchanged, and no charset lookup takes place.
        /// </summary>
        public static string EncodeHeader(string text, string charset, TextEncodingMode mode)
        {
            string result = "";
            TextEncodingMode selectedMode = TextEncodingMode.EncodingNone;
            if (mode == default(TextEncodingMode))
            {
                if (RequiresEncoding(text, charset))
                {
                    selectedMode = TextEncodingMode.EncodingBase64;
                }
                else
                {
                    selectedMode = TextEncodingMode.EncodingNone;
                }
            }
            else
            {
                selectedMode = mode;
            }

            if (selectedMode == TextEncodingMode.EncodingNone)
            {
                return text;
            }

            // isUtf8 only changes how chunk sizes are estimated below, not how the bytes are
            // produced.
            bool isUtf8 = string.Compare(charset, "utf-8", StringComparison.OrdinalIgnoreCase) == 0;
            // Encoding.GetEncoding throws for a charset name it does not recognise, and nothing
            // here catches it.
            Encoding encoding = Encoding.GetEncoding(charset);
            byte[] bytes = encoding.GetBytes(text);
            if (selectedMode == TextEncodingMode.EncodingBase64)
            {
                string value = "";
                Encoding chunkEncoding = Encoding.GetEncoding(charset);
                // Chunks are cut from the text decoded back from the charset's bytes, so each
                // chunk is re-encoded from exactly what the charset produced for the whole text.
                string decoded = chunkEncoding.GetString(bytes, 0, bytes.Length);
                int length = decoded.Length;
                int position = 0;
                bool pendingSurrogate = false;
                // Each pass of the outer loop builds one encoded word from the next run of
                // characters.
                do
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    int size = 0;
                    do
                    {
                        if (position >= length)
                        {
                            break;
                        }

                        char ch = decoded[position];
                        position++;
                        // Estimates the encoded byte cost of each character. For UTF-8, characters
                        // below 127 count 1, below 2047 count 2 and below 8192 count 4. Characters
                        // from 8192 up count nothing when first seen and 6 together with the next
                        // such character. Other charsets count 1 below 255 and 2 otherwise.
                        if (isUtf8)
                        {
                            if (ch < 127)
                            {
                                pendingSurrogate = false;
                                size++;
                            }
                            else if (ch < 2047)
                            {
                                pendingSurrogate = false;
                                size += 2;
                            }
                            else if (ch < 8192)
                            {
                                pendingSurrogate = false;
                                size += 4;
                            }
                            else if (pendingSurrogate)
                            {
                                size += 6;
                                pendingSurrogate = false;
                            }
                            else
                            {
                                pendingSurrogate = true;
                            }
                        }
                        else if (ch < 255)
                        {
                            size++;
                        }
                        else
                        {
                            size += 2;
                        }

                        stringBuilder.Append(ch);
                    }
                    while (size < 36 || char.IsHighSurrogate(decoded[position - 1]));
                    if (stringBuilder.Length > 0)
                    {
                        string chunk = stringBuilder.ToString();
                        byte[] chunkBytes = chunkEncoding.GetBytes(chunk);
                        // A line length of 1024 keeps the Base64 text of one chunk, about 48
                        // characters for 36 bytes, free of any inserted line break.
                        byte[] encoded = EncodeBase64(chunkBytes, 1024, LineBreak);
                        // Base64 output is plain ASCII, so decoding it as UTF-8 gives the same
                        // characters.
                        value += string.Format("=?{0}?B?{1}?=", charset, Encoding.UTF8.GetString(encoded, 0, encoded.Length));
                        // Words are joined by a single space, and none is added after the last
                        // word.
                        if (position < length)
                        {
                            value += " ";
                        }
                    }
                }
                while (position < length);
                result += value;
            }
            else
            {
                // In the Q form a space becomes '_' (byte 95). This happens before escaping, so
                // the spaces are not escaped as "=20".
                for (int i = 0; i < bytes.Length; i++)
                {
                    if (bytes[i] == 32)
                    {
                        bytes[i] = 95;
                    }
                }
                // Unlike the Base64 path, the quoted-printable result goes into a single encoded
                // word and is not split into chunks.
                string value = EncodeQuotedPrintable(bytes, LineLength, LineBreak, ContentEncodingKind.EncodingHeader);
                value = value.Trim(" ".ToCharArray());
                result += string.Format("=?{0}?Q?{1}?=", charset, value);
            }

            return result;
        }
        /// <summary>
        /// Returns true when the text has 56 or more characters, when the charset yields a
        /// different number of bytes than characters (multibyte output), or when any byte lies
        /// outside 32–126. Example: "Hello" in utf-8 gives false, while "Héllo" gives 6 bytes for 5
        /// characters and so true.
        /// </summary>
        public static bool RequiresEncoding(string text, string charset)
        {
            int length = text.Length;
            int limit = 56;
            if (length >= limit)
            {
                return true;
            }

            Encoding encoding = Encoding.GetEncoding(charset);
            byte[] bytes = encoding.GetBytes(text);
            if (text.Length != bytes.Length)
            {
                return true;
            }

            int count = bytes.Length;
            for (int i = 0; i < count; i++)
            {
                byte b = bytes[i];
                if (b > 126)
                {
                    return true;
                }

                if (b < 32)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Wraps bytes decoded with the given charset at roughly width bytes per line. Existing
        /// LF-ended lines are kept as they are, and a long line breaks after its last space, tab,
        /// ';', ',', '?' or '!'. Null data gives "", a null separator falls back to LineBreak, and
        /// widths below 10 are raised to 10.
        /// </summary>
        public static string WrapBytes(byte[] data, int width, string separator, string charset)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (data == null)
            {
                return stringBuilder.ToString();
            }

            string lineBreak;
            if (separator != null)
            {
                lineBreak = separator;
            }
            else
            {
                lineBreak = LineBreak;
            }

            if (width < 10)
            {
                width = 10;
            }

            char[] breakChars = new char[]
            {
                ' ',
                '\t',
                ';',
                ',',
                '?',
                '!'
            };
            Encoding encoding = Encoding.GetEncoding(charset);
            int position = 0;
            char[] window = new char[width];
            while (position < data.Length)
            {
                // A tail shorter than width is appended whole and ends the loop, so the last line
                // gets no added break.
                if (data.Length - position < width)
                {
                    stringBuilder.Append(encoding.GetString(data, position, data.Length - position));
                    break;
                }

                // A new decoder turns at most width bytes into characters. The position is later
                // advanced by the byte count of the emitted characters, not by width, so it
                // follows what was actually decoded.
                string line = new string(window, 0, encoding.GetDecoder().GetChars(data, position, width, window, 0, false));
                int windowStart = position;
                int index = -1;
                // Each complete line inside the window, including its LF, is copied as it is, and
                // the position moves past it.
                while ((index = line.IndexOf("\n")) != -1)
                {
                    string head = line.Substring(0, index + 1);
                    stringBuilder.Append(head);
                    position += encoding.GetByteCount(head);
                    line = line.Substring(index + 1);
                }

                // If any line was copied, the loop starts again at the new position, so the rest
                // is measured with a full window.
                if (position > windowStart)
                {
                    continue;
                }

                int lineBytes = encoding.GetByteCount(line);
                // Checks the byte at position + lineBytes + 1. When it is CR or LF the window is
                // emitted without an added break, leaving the existing line end to close the line.
                if (position + lineBytes < data.Length - 1 && (data[position + lineBytes + 1] == 13 || data[position + lineBytes + 1] == 10))
                {
                    stringBuilder.Append(line);
                    position += lineBytes;
                    continue;
                }

                // Breaks after the last break character, which stays on the current line. Example:
                // width 10 and "hello world foo" give the window "hello worl", so "hello " plus a
                // break is emitted and the next window starts at "world".
                index = line.LastIndexOfAny(breakChars);
                if (index != -1)
                {
                    string head = line.Substring(0, index + 1);
                    stringBuilder.Append(head);
                    stringBuilder.Append(lineBreak);
                    position += encoding.GetByteCount(head);
                    continue;
                }

                // With no break character in the window, the line is cut hard at the window end.
                stringBuilder.Append(line);
                stringBuilder.Append(lineBreak);
                position += lineBytes;
            }

            return stringBuilder.ToString();
        }
        /// <summary>
        /// The character-based twin of WrapBytes. It has the same rules (null gives "", the width
        /// floor is 10, LF lines are kept, and lines break after the last space, tab, ';', ',', '?'
        /// or '!'), but it counts characters instead of encoded bytes.
        /// </summary>
        public static string WrapString(string text, int width, string separator)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (text == null)
            {
                return stringBuilder.ToString();
            }

            string lineBreak;
            if (separator != null)
            {
                lineBreak = separator;
            }
            else
            {
                lineBreak = LineBreak;
            }

            if (width < 10)
            {
                width = 10;
            }

            char[] breakChars = new char[]
            {
                ' ',
                '\t',
                ';',
                ',',
                '?',
                '!'
            };
            int position = 0;
            while (position < text.Length)
            {
                if (text.Length - position < width)
                {
                    stringBuilder.Append(text.Substring(position));
                    break;
                }

                string line = text.Substring(position, width);
                int index = -1;
                while ((index = line.IndexOf("\n")) != -1)
                {
                    stringBuilder.Append(line.Substring(0, index + 1));
                    line = line.Substring(index + 1);
                    // The position advances past each copied line, so the next window starts right
                    // after its LF.
                    position += index + 1;
                }

                // A remainder shorter than width means at least one LF line was taken, so the loop
                // restarts from the new position to fill a full window.
                if (line.Length < width)
                {
                    continue;
                }

                // Same look-ahead as in WrapBytes: a CR or LF at position + width + 1 lets the
                // window pass without an added break.
                if (position + line.Length < text.Length - 1 && (text[position + line.Length + 1] == '\r' || text[position + line.Length + 1] == '\n'))
                {
                    stringBuilder.Append(line);
                    position += line.Length;
                    continue;
                }

                index = line.LastIndexOfAny(breakChars);
                if (index != -1)
                {
                    stringBuilder.Append(line.Substring(0, index + 1));
                    stringBuilder.Append(lineBreak);
                    position += index + 1;
                    continue;
                }

                stringBuilder.Append(line);
                stringBuilder.Append(lineBreak);
                position += line.Length;
            }

            return stringBuilder.ToString();
        }
        /// <summary>
        /// Returns the part after the last '/' or '\', with surrounding whitespace trimmed.
        /// Example: "C:\dir/a.txt " gives "a.txt". A path ending in a separator gives "", and a
        /// path with no separator is only trimmed.
        /// </summary>
        public static string GetFileNameOnly(string path)
        {
            string ret = "";
            char[] separators = new char[]
            {
                '/',
                '\\'
            };
            int index = path.LastIndexOfAny(separators);
            if (index != -1)
            {
                ret = path.Substring(index + 1).Trim();
            }
            else
            {
                ret = path.Trim();
            }

            return ret;
        }
        /// <summary>
        /// Runs Base64EncodeInto twice. The first call, with a null buffer, only computes the
        /// output length; the second fills an array of exactly that size, so the result has no
        /// unused bytes.
        /// </summary>
        public static byte[] EncodeBase64(byte[] data, int lineLength, string separator)
        {
            byte[] output = null;
            int outputLength = 0;
            Base64EncodeInto(data, lineLength, separator, ref output, ref outputLength);
            output = new byte[outputLength];
            Base64EncodeInto(data, lineLength, separator, ref output, ref outputLength);
            return output;
        }
        /// <summary>
        /// Base64-encodes data into output and inserts the line break each time a line reaches
        /// lineLength characters. When output is null, positions are only counted, which gives the
        /// sizing pass. Null or empty data sets outputLength to 0.
        /// </summary>
        protected internal static int Base64EncodeInto(byte[] data, int lineLength, string separator, ref byte[] output, ref int outputLength)
        {
            if (data != null && data.Length != 0)
            {
                string lineBreak;
                if (separator != null)
                {
                    lineBreak = separator;
                }
                else
                {
                    lineBreak = LineBreak;
                }

                byte[] breakBytes = Encoding.UTF8.GetBytes(lineBreak);
                // The line length is raised to at least 12. A length that is not a multiple of 4
                // is increased by its remainder, so 13 becomes 14.
                if (lineLength < 12)
                {
                    lineLength = 12;
                }

                int remainder = lineLength % 4;
                if (remainder != 0)
                {
                    lineLength += remainder;
                }

                int length = data.Length;
                byte[] block = new byte[3];
                int readPosition = 0;
                int writePosition = 0;
                int lineFill = 0;
                // The strict "<" leaves the last 1–3 bytes for the tail step. Example: 6 bytes
                // encode the first 3 here and the last 3 below, giving 8 characters.
                while (readPosition + 3 < length)
                {
                    if (output != null)
                    {
                        Buffer.BlockCopy(data, readPosition, block, 0, 3);
                        EncodeBase64Block(block, 3, output, writePosition);
                    }

                    readPosition += 3;
                    writePosition += 4;
                    lineFill += 4;
                    // A break is written after the group that fills the line. With lineLength 76,
                    // that is after every 19 groups.
                    if (lineFill >= lineLength)
                    {
                        if (output != null)
                        {
                            Buffer.BlockCopy(breakBytes, 0, output, writePosition, breakBytes.Length);
                        }

                        writePosition += breakBytes.Length;
                        lineFill = 0;
                    }
                }

                // The tail step handles 3 remaining bytes as a full group, and 1 or 2 bytes as a
                // padded one.
                if (length > readPosition)
                {
                    if (output != null)
                    {
                        // A fresh zeroed block stops bytes left from the previous group from
                        // leaking into the padded bits.
                        block = new byte[3];
                        Buffer.BlockCopy(data, readPosition, block, 0, length - readPosition);
                        EncodeBase64Block(block, length - readPosition, output, writePosition);
                    }

                    writePosition += 4;
                    lineFill += 4;
                    // A break is also added after the final group when it fills the line, so the
                    // output can end with the line break.
                    if (lineFill >= lineLength)
                    {
                        if (output != null)
                        {
                            Buffer.BlockCopy(breakBytes, 0, output, writePosition, breakBytes.Length);
                        }

                        writePosition += breakBytes.Length;
                        lineFill = 0;
                    }
                }

                outputLength = writePosition;
                return outputLength;
            }

            outputLength = 0;
            return outputLength;
        }
        /// <summary>
        /// Packs three bytes into 24 bits and writes four alphabet characters from last to first,
        /// taking 6 bits each time. Positions past count receive '='. Example: count 1 gives two
        /// characters and "==", and count 2 gives three characters and "=".
        /// </summary>
        protected static void EncodeBase64Block(byte[] block, int count, byte[] output, int offset)
        {
            uint bits = (uint)((block[0] << 16) + (block[1] << 8) + block[2]);
            for (int i = 3; i >= 0; i--)
            {
                if (i - count > 0)
                {
                    output[offset + i] = Convert.ToByte('=');
                }
                else
                {
                    // Base64Alphabet must have at least 64 entries, because the index is the low 6
                    // bits.
                    output[offset + i] = Base64Alphabet[bits & 63u];
                }

                bits >>= 6;
            }
        }
        /// <summary>
        /// Looks up the extension, from the last dot and including it, in the MimeTypes table
        /// [extension, type] without regard to case. Example: "report.PDF" is matched through
        /// ".PDF". A name without a dot, a missing entry, an empty table value or any exception
        /// gives "application/octet-stream".
        /// </summary>
        public static string GetMimeType(string fileName)
        {
            string mimeType = "application/octet-stream";
            string extension = "";
            int index = fileName.LastIndexOf('.');
            if (index == -1)
            {
                return mimeType;
            }

            try
            {
                extension = fileName.Substring(index);
                int length = MimeTypes.GetLength(0);
                for (int i = 0; i < length; i++)
                {
                    if (string.Compare(extension, MimeTypes[i, 0], StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        mimeType = MimeTypes[i, 1];
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            if (mimeType.Length == 0)
            {
                mimeType = "application/octet-stream";
            }

            return mimeType;
        }
        /// <summary>
        /// Decides whether a quoted-printable line may end where it is. It returns true with
        /// breakPosition set, or false after dropping trailing characters so the caller can try
        /// again with a shorter line. An empty line returns true at position 0.
        /// </summary>
        private static bool FoldQuotedPrintableLine(ref LineBuffer line, int maxLength, ref int breakPosition, bool softBreak)
        {
            if (line.GetLength() == 0)
            {
                breakPosition = 0;
                return true;
            }

            char lastChar = line.CharAt(line.GetLength() - 1);
            switch (lastChar)
            {
                // A trailing space, dot or tab is not left bare at a line end.
                case ' ':
                case '.':
                case '\t':
                    // For a hard break, the character is replaced by its "=XX" escape when the
                    // line fits in maxLength - 2, so a trailing space becomes "=20". breakPosition
                    // keeps the length from before the replacement.
                    if (!softBreak)
                    {
                        if (line.GetLength() <= maxLength - 2)
                        {
                            byte code = Convert.ToByte(lastChar);
                            string escaped = string.Format("={0}", code.ToString("X"));
                            breakPosition = line.GetLength();
                            line = line.Slice(0, line.GetLength() - 1);
                            line.Append(escaped);
                            return true;
                        }

                        line = line.Slice(0, line.GetLength() - 1);
                        return false;
                    }

                    // A soft break needs room for its '=' marker, so the line must fit in
                    // maxLength - 1.
                    if (line.GetLength() <= maxLength - 1)
                    {
                        breakPosition = line.GetLength();
                        return true;
                    }

                    line = line.Slice(0, line.GetLength() - 1);
                    return false;
                default:
                    // A trailing '=', or a '=' just before the last character, marks an unfinished
                    // escape. It is cut off so that an escape is never split across lines.
                    if (lastChar == '=')
                    {
                        line = line.Slice(0, line.GetLength() - 1);
                        return false;
                    }

                    if (line.GetLength() > 1)
                    {
                        char previousChar = line.CharAt(line.GetLength() - 2);
                        if (previousChar == '=')
                        {
                            line = line.Slice(0, line.GetLength() - 2);
                            return false;
                        }
                    }

                    if (!softBreak)
                    {
                        breakPosition = line.GetLength();
                        return true;
                    }

                    if (line.GetLength() > maxLength - 1)
                    {
                        line = line.Slice(0, line.GetLength() - 1);
                        return false;
                    }

                    breakPosition = line.GetLength();
                    return true;
            }
        }
        /// <summary>
        /// Reads the value before the first ';' (59), or all the remaining bytes if there is none,
        /// and trims spaces. Example: "text/plain; charset=utf-8" gives "text/plain". A null cursor
        /// returns false with text "".
        /// </summary>
        public static bool TryReadValueUntilSemicolon(ByteCursor buffer, ref string text)
        {
            text = "";
            if (buffer.IsNull())
            {
                return false;
            }

            ByteCursor end = buffer.FindByte(59);
            if (end == null)
            {
                text = buffer.ToString();
            }
            else
            {
                text = buffer.ReadString(end - buffer);
            }

            text = text.Trim(" ".ToCharArray());
            return true;
        }
        /// <summary>
        /// Finds a parameter after a ';' by name, ignoring case. The segment before the first ';'
        /// is never searched. Example: `text/plain; charset="utf-8"` with name "charset" gives
        /// "utf-8". A name followed by anything but optional whitespace and '=' is skipped, so
        /// "names=x" does not match the name "name".
        /// </summary>
        public static bool TryGetParameter(ByteCursor buffer, string name, ref string text)
        {
            string str = "";
            text = str;
            if (buffer.IsNull())
            {
                return false;
            }

            if (name.Length == 0)
            {
                return false;
            }

            ByteCursor cursor = buffer.Clone();
            if (cursor.Remaining == 0)
            {
                return false;
            }

            while ((cursor = cursor.FindByte(59)) != null)
            {
                // Skips repeated semicolons and any whitespace or line breaks before the parameter
                // name.
                while (cursor.Current == 59 || cursor.Current == 32 || cursor.Current == 9 || cursor.Current == 13 || cursor.Current == 10)
                {
                    cursor++;
                }

                if (cursor.AtEnd)
                {
                    return false;
                }

                if (ByteCursor.ComparePrefixStringIgnoreCase(cursor, name, name.Length) != 0)
                {
                    continue;
                }

                cursor += name.Length;
                while (cursor.Current == 32 || cursor.Current == 9 || cursor.Current == 13 || cursor.Current == 10)
                {
                    cursor++;
                }

                if (cursor.AtEnd)
                {
                    return false;
                }

                if (cursor.Current != 61)
                {
                    continue;
                }

                cursor++;
                while (cursor.Current == 32 || cursor.Current == 9 || cursor.Current == 13 || cursor.Current == 10)
                {
                    cursor++;
                }

                // A '=' at the very end of the buffer counts as found, with an empty value.
                if (cursor.AtEnd)
                {
                    return true;
                }

                byte delimiter = 59;
                // A quoted value (34) ends at the closing quote rather than at the next ';', so a
                // semicolon inside quotes is kept.
                if (cursor.Current == 34)
                {
                    cursor++;
                    delimiter = 34;
                }

                ByteCursor end = cursor.FindByte(delimiter);
                if (end != null)
                {
                    text = cursor.ReadString(end - cursor);
                }
                else
                {
                    text = cursor.ToString();
                }

                // Trimming also strips quotes, which covers an unquoted value that contains them
                // and an unclosed quote.
                text = text.Trim("\t\r\n \"".ToCharArray());
                return true;
            }

            return false;
        }
        /// <summary>
        /// Returns the fieldIndex-th (0-based) "name:value" header field, with its folded
        /// continuation lines. length counts from the buffer start to the end of the value.
        /// Example: in "From: a\r\nTo: b\r\n\r\n", fieldIndex 1 returns name "To".
        /// </summary>
        public static bool TryReadHeaderField(ByteCursor buffer, ref string name, ref string value, int fieldIndex, ref int length)
        {
            ByteCursor cursor = buffer.Clone();
            int count = 0;
            bool first = true;
            value = "";
            name = "";
            if (cursor.IsNull())
            {
                return false;
            }

            if (cursor.Remaining == 0)
            {
                return false;
            }

            while (true)
            {
                if (!first)
                {
                    if (cursor.AtEnd)
                    {
                        return false;
                    }

                    // After the first field, the scan jumps to the next LF so that each field
                    // starts at a line start.
                    cursor = cursor.FindByte(10);
                    if (cursor == null)
                    {
                        return false;
                    }
                }

                first = false;
                if (cursor.Current == 10)
                {
                    cursor++;
                    // A line starting with a space or tab continues the previous field, so it is
                    // passed over instead of being read as a new field.
                    if (cursor.Current == 32)
                    {
                        continue;
                    }

                    if (cursor.Current == 9)
                    {
                        continue;
                    }

                    // A line break right after the LF marks the blank line that ends the header
                    // block, so the field is not found.
                    if (ByteCursor.ComparePrefixStringIgnoreCase(cursor, LineBreak, LineBreak.Length) == 0)
                    {
                        return false;
                    }
                }

                // The colon is searched for forward from the line start. When none remains, the
                // cursor moves one byte on and the loop tries the next line.
                ByteCursor colon = cursor.FindByte(58);
                if (colon == null)
                {
                    cursor++;
                }
                else
                {
                    name = cursor.ReadString(colon - cursor);
                    cursor = colon.Clone();
                    if (cursor.Current == 58)
                    {
                        cursor++;
                        if (count == fieldIndex)
                        {
                            break;
                        }

                        count++;
                    }
                }
            }

            string fieldValue = null;
            ByteCursor scan = cursor.Clone();
            // The value runs through each LF that is followed by a space or tab, and ends with the
            // first LF that is not.
            while (true)
            {
                ByteCursor lineEnd = scan.FindByte(10);
                if (lineEnd == null)
                {
                    break;
                }

                lineEnd++;
                if (lineEnd.Current != 32 && lineEnd.Current != 9)
                {
                    fieldValue = cursor.ReadString(lineEnd - cursor);
                    break;
                }

                scan = lineEnd.Clone();
            }

            // Without a closing LF, the value runs to the end of the buffer.
            if (fieldValue == null)
            {
                fieldValue = cursor.ToString();
            }

            value = fieldValue;
            length = cursor - buffer + value.Length;
            name = name.Trim(" ".ToCharArray());
            value = value.Trim(" ".ToCharArray());
            return true;
        }
        /// <summary>
        /// Finds a header by name without regard to case, where the name must be followed directly
        /// by ':' (58). start is the offset of the name, and the value includes any folded
        /// continuation lines. Either an empty name or a null cursor returns false.
        /// </summary>
        public static bool TryReadNamedHeader(ByteCursor buffer, string name, ref string text, ref int start, ref int length)
        {
            ByteCursor cursor = buffer.Clone();
            bool first = true;
            text = "";
            if (name.Length == 0)
            {
                return false;
            }

            if (cursor.IsNull())
            {
                return false;
            }

            while (true)
            {
                if (!first)
                {
                    if (cursor.AtEnd)
                    {
                        return false;
                    }

                    // The cursor returned by FindLineBreak is tested for a continuation line,
                    // which is skipped, and for an empty line, which ends the header block.
                    cursor = cursor.FindLineBreak();
                    if (cursor == null)
                    {
                        return false;
                    }

                    if (cursor.Current == 32)
                    {
                        continue;
                    }

                    if (cursor.Current == 9)
                    {
                        continue;
                    }

                    if (cursor.Current == 13 || cursor.Current == 10)
                    {
                        return false;
                    }
                }

                first = false;
                // A name that matches but is not followed by ':' is ignored, so "Content" does not
                // match a "Content-Type:" line.
                if (ByteCursor.ComparePrefixStringIgnoreCase(cursor, name, name.Length) == 0)
                {
                    start = cursor.Offset;
                    cursor += name.Length;
                    if (cursor.Current == 58)
                    {
                        break;
                    }
                }
            }

            cursor++;
            string headerValue = null;
            ByteCursor scan = cursor.Clone();
            while (true)
            {
                ByteCursor lineStart = scan.FindLineBreak();
                if (lineStart == null)
                {
                    break;
                }

                // The value ends at the first line start that is not a space or tab. Folded lines
                // stay inside it.
                if (lineStart.Current != 32 && lineStart.Current != 9)
                {
                    headerValue = cursor.ReadString(lineStart - cursor);
                    break;
                }

                scan = lineStart.Clone();
            }

            if (headerValue == null)
            {
                headerValue = cursor.ToString();
            }

            text = headerValue;
            length = cursor - buffer + text.Length;
            text = text.Trim(" ".ToCharArray());
            return true;
        }
    }
}
