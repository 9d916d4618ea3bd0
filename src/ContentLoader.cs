using System;
using System.Text;
using System.Threading.Tasks;
using Windows.ApplicationModel.Store;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;

namespace CalsaFen
{
    internal partial class ContentLoader
    {
        public static int LineLength;
        public static String ProductName;
        public static String LineBreak;
        protected static byte[] Base64Alphabet;
        private static String LicenseSalt;
        private static String DefaultSalt;
        protected static String[,] CodeNames;
        protected static String[,] MimeTypes;

        public ContentLoader() { }

        protected internal static String DecodeBase64Text(String v)
        {
            byte[] _localeByteArray = Convert.FromBase64String(v);
            return Encoding.UTF8.GetString(_localeByteArray, 0, _localeByteArray.Length);
        }

        protected internal static bool IsValidLicenseLength(String v, String s, bool isC)
        {
            const int LICENSE_FILE_SIZE_MAX = 2006;
            const int LICENSE_FILE_SIZE_MIN = 0;

            if (!isC)
            {
                return false;
            }
            if (v.Length > LICENSE_FILE_SIZE_MAX)
            {
                return false;
            }
            if (v.Length == LICENSE_FILE_SIZE_MIN)
            {
                return false;
            }
            return ValidateSerial(v, s, isC);
        }

        protected internal static bool VerifyChecksum(String v, String s)
        {
            const int RELEASEDATE_KEY_POS = 15;
            const int RELEASEDATE_KEY_LEN = 5;
            const int RELEASEDATE_POS = 21;

            // release date key
            String _sKey = v.Substring(RELEASEDATE_KEY_POS, RELEASEDATE_KEY_LEN);
            int _iDateTime = int.Parse(_sKey);

            if (_iDateTime == 101)
            {
                return false;
            }

            if (_iDateTime == 424)
            {
                return false;
            }

            if (_iDateTime == 295)
            {
                return false;
            }

            _sKey = v.Substring(RELEASEDATE_POS);

            String _sbh = v.Substring(0, RELEASEDATE_POS);

            StringBuilder sb = new StringBuilder();
            int i, j;
            for (i = 0, j = 0; i < _sbh.Length; i++)
            {
                sb.Append(_sbh[i]);

                if (j >= s.Length)
                {
                    continue;
                }

                sb.Append(s[j]);
                j++;
            }

            Encoding _enc = Encoding.UTF8;
            byte[] utf8_bytes = _enc.GetBytes(sb.ToString());

            HashAlgorithmProvider md5 =
                HashAlgorithmProvider.OpenAlgorithm(
                HashAlgorithmNames.Md5);
            CryptographicHash md5hasher = md5.CreateHash();
            md5hasher.Append(CryptographicBuffer.CreateFromByteArray(utf8_bytes));

            byte[] md5_bytes = null;
            CryptographicBuffer.CopyToByteArray(
                 md5hasher.GetValueAndReset(), out md5_bytes);

            StringBuilder _sb = new StringBuilder();
            for (i = 0; i < md5_bytes.Length; i++)
            {
                byte b = md5_bytes[i];
                _sb.Append(b.ToString(ResourceStrings.LookupString("", 59837)));
                if (i == 7)
                {
                    _sb.Append(ResourceStrings.LookupString("", 62010));
                }
            }

            String _tsd = _sb.ToString();

            _sKey = _sKey.Replace('U', '0');
            _sKey = _sKey.Replace('V', '0');
            _sKey = _sKey.Replace('T', '0');

            return String.Compare(_sKey, _tsd, StringComparison.OrdinalIgnoreCase) == 0;
        }

        protected internal static bool VerifyHash(String v, String s, string expire_date)
        {
            StringBuilder sb = new StringBuilder();

            int i, j;
            for (i = 0, j = 0; i < v.Length; i++)
            {
                sb.Append(v[i]);

                if (j >= s.Length)
                {
                    continue;
                }

                sb.Append(s[j]);
                j++;
            }

            Encoding _enc = Encoding.UTF8;
            byte[] utf8_bytes = _enc.GetBytes(sb.ToString());

            HashAlgorithmProvider md5 =
                HashAlgorithmProvider.OpenAlgorithm(
                HashAlgorithmNames.Md5);
            CryptographicHash md5hasher = md5.CreateHash();
            md5hasher.Append(CryptographicBuffer.CreateFromByteArray(utf8_bytes));

            byte[] md5_bytes = null;
            CryptographicBuffer.CopyToByteArray(
                 md5hasher.GetValueAndReset(), out md5_bytes);

            StringBuilder _tsd = new StringBuilder();
            for (i = 0; i < md5_bytes.Length; i++)
            {
                byte b = md5_bytes[i];
                _tsd.Append(b.ToString(ResourceStrings.LookupString("", 59837)));
            }

            String fileMd5 = _tsd.ToString();

            return String.Compare(expire_date, fileMd5, StringComparison.OrdinalIgnoreCase) == 0;
        }

        protected internal static bool ValidateSerial(String v, String s, bool isC)
        {
            int iLen = v.Length;
            const int MIN_REGKEY_LEN = 4;

            if (iLen > MIN_REGKEY_LEN && v[3] == 'B')
            {
                if (v.Length == 54)
                {
                    return VerifyChecksum(v, DefaultSalt);
                }
                return false;
            }

            int j = v.LastIndexOf('-'); // start of expire date key
            if (j == -1)
            {
                return false;
            }

            string _dateTime = v.Substring(j - 5, 5);
            int _iDateTime = int.Parse(_dateTime);
            if (_iDateTime < 0 || _iDateTime > 1000)
            {
                return false;
            }

            if (_iDateTime >= 1 && _iDateTime <= 121) {
                return false;
            }
            if ((_iDateTime >= 153) && (_iDateTime <= 247)) {
                return false;
            }
            if ((_iDateTime >= 288) && (_iDateTime <= 325)) {
                return false;
            }
            if (_iDateTime == 345) {
                return false;
            }
            if ((_iDateTime >= 395) && (_iDateTime <= 397)) {
                return false;
            }
            if ((_iDateTime >= 404) && (_iDateTime <= 576)) {
                return false;
            }
            if (_iDateTime == 586) {
                return false;
            }
            if (_iDateTime == 602) {
                return false;
            }
            if (_iDateTime == 605) {
                return false;
            }
            if (_iDateTime == 626) {
                return false;
            }
            if (_iDateTime == 650) {
                return false;
            }
            if ((_iDateTime >= 662) && (_iDateTime <= 722)) {
                return false;
            }
            if (_iDateTime == 724) {
                return false;
            }
            if (_iDateTime == 758) {
                return false;
            }
            if (_iDateTime == 762) {
                return false;
            }
            if (_iDateTime == 763) {
                return false;
            }
            if ((_iDateTime >= 773) && (_iDateTime <= 774)) {
                return false;
            }
            if (_iDateTime == 826) {
                return false;
            }
            if (_iDateTime == 830) {
                return false;
            }
            if ((_iDateTime >= 855) && (_iDateTime <= 899)) {
                return false;
            }
            if (_iDateTime == 916) {
                return false;
            }
            if (_iDateTime == 926) {
                return false;
            }
            if (_iDateTime == 943) {
                return false;
            }
            if (_iDateTime == 944) {
                return false;
            }
            if (_iDateTime == 976) {
                return false;
            }

            string _email = v.Substring(0, j + 1);
            string _date = v.Substring(j + 1);

            s = LicenseSalt;

            if (_date.Length == 0)
            {
                return false;
            }

            if (_email.Length == 0)
            {
                return false;
            }

            return VerifyHash(_email, s, _date);
        }

        protected internal static bool CheckTrialStatus(String _MAGIC_LICENSE_, System.Type _class)
        {
            const int _COMMON_VALUE_ = 0;

            if (String.Compare(_MAGIC_LICENSE_, DecodeBase64Text(ResourceStrings.LookupString("", 59739)), StringComparison.Ordinal) != _COMMON_VALUE_)
            {
                throw new System.Exception(DecodeBase64Text(ResourceStrings.LookupString("", 58920)));
            }

            LicenseInformation licenseInformation = CurrentApp.LicenseInformation;
            if (licenseInformation.IsActive)
            {
                throw new System.Exception(DecodeBase64Text(ResourceStrings.LookupString("", 63383)));
            }

            return false;
        }

        public static String DecodeMimeText(ByteCursor source, String charSet)
        {
            if (source.Remaining == 0)
            {
                return "";
            }

            ByteCursor cursor = source.Clone();
            byte[] bytes = new byte[cursor.Remaining];
            int count = 0;
            bool encoded = true;
            if (ByteCursor.SeekString(cursor, ResourceStrings.LookupString("", 60136)) == null)
            {
                encoded = false;
            }

            while (!cursor.AtEnd)
            {
                if (cursor.Current == 13)
                {
                    cursor++;
                    if (cursor.Current == 10)
                    {
                        cursor++;
                        if (cursor.Current == 32 || cursor.Current == 9)
                        {
                            cursor++;
                            if (!encoded)
                            {
                                bytes[count] = 32;
                                count++;
                            }
                        }
                    }
                }
                else if (cursor.Current == 10)
                {
                    cursor++;
                    if (cursor.Current == 32 || cursor.Current == 9)
                    {
                        cursor++;
                        if (!encoded)
                        {
                            bytes[count] = 32;
                            count++;
                        }
                    }
                }
                else
                {
                    bytes[count] = cursor.Current;
                    count++;
                    cursor++;
                }
            }

            Encoding textEncoding = null;
            try
            {
                textEncoding = Encoding.GetEncoding(charSet);
            }
            catch (Exception)
            {
            }

            if (textEncoding == null)
            {
                textEncoding = Encoding.UTF8;
            }

            // rfc 2047 decode
            if (!encoded)
            {
                return textEncoding.GetString(bytes, 0, count);
            }

            if (count < bytes.Length)
            {
                byte[] trimmed = new byte[count];
                Buffer.BlockCopy(bytes, 0, trimmed, 0, count);
                bytes = trimmed;
            }

            cursor = (ByteCursor)bytes;
            ByteCursor rest = cursor;

            StringBuilder resultsb = new StringBuilder();

            // offset of "=?"
            while ((cursor = ByteCursor.SeekString(rest, ResourceStrings.LookupString("", 60136))) != null)
            {
                int plainLength = cursor - rest;
                if (plainLength > 0)
                {
                    resultsb.Append(textEncoding.GetString(rest.Data, rest.Position, plainLength));
                }

                cursor += ResourceStrings.LookupString("", 60136).Length;
                ByteCursor _temp = cursor.FindByte(63);
                if (_temp == null) // no more string
                {
                    break;
                }

                string _enc = textEncoding.GetString(cursor.Data, cursor.Position, _temp - cursor);
                _temp++;

                try
                {
                    textEncoding = Encoding.GetEncoding(_enc);
                }
                catch (Exception)
                {
                }

                if (textEncoding == null)
                {
                    textEncoding = Encoding.UTF8;
                }

                bool _qp = false;
                if (_temp.CurrentLowerCase == 98)
                {
                    _qp = false;
                }
                else
                {
                    if (_temp.CurrentLowerCase != 113)
                    {
                        break;
                    }
                    _qp = true;
                }

                _temp++; // skip "Q" or "B"
                if (_temp.Current != 63)
                {
                    break; // it must be "?"
                }

                _temp++;
                cursor = _temp.Clone(); // begin of decoded data

                // find =?utf-8?B?xxxxxxx?= end offset
                _temp = ByteCursor.SeekString(cursor, ResourceStrings.LookupString("", 62962));
                if (_temp == null)
                {
                    break; // the string is incomplete
                }

                if ((_temp - cursor) > 0)
                {
                    byte[] encodedBytes = new byte[_temp - cursor];
                    Buffer.BlockCopy(cursor.Data, cursor.Position,
                        encodedBytes, 0, _temp - cursor);
                    if (_qp)
                    {
                        // "_" should be replaced as SPACE
                        int _len_ = encodedBytes.Length;
                        for (int index = 0; index < _len_; index++)
                        {
                            if (encodedBytes[index] == 95)
                            {
                                encodedBytes[index] = 32;
                            }
                        }

                        byte[] decodedBytes = null;
                        int _l = DecodeQuotedPrintable(encodedBytes, ref decodedBytes);
                        decodedBytes = new byte[_l];
                        DecodeQuotedPrintable(encodedBytes, ref decodedBytes);
                        resultsb.Append(textEncoding.GetString(decodedBytes, 0, decodedBytes.Length));
                    }
                    else
                    {
                        byte[] decodedBytes = null;
                        int _ll = DecodeBase64Bytes(encodedBytes, ref decodedBytes);
                        decodedBytes = new byte[_ll];
                        DecodeBase64Bytes(encodedBytes, ref decodedBytes);
                        resultsb.Append(textEncoding.GetString(decodedBytes, 0, decodedBytes.Length));
                    }
                }

                _temp += ResourceStrings.LookupString("", 62962).Length;
                rest = _temp.Clone();
            }

            if (!rest.AtEnd)
            {
                resultsb.Append(textEncoding.GetString(rest.Data,
                    rest.Position, rest.Remaining));
            }

            return resultsb.ToString();
        }

        public static int CountBase64Bytes(byte[] source, ref byte[] output)
        {
            int length = source.Length;

            int j = 0;
            for (int i = 0; i < length; i++)
            {
                switch (source[i])
                {
                    case 61:        // '='
                    case 43:        // '+'
                    case 47:        // '/'
                    case 48:        // '0'
                    case 49:        // '1'
                    case 50:        // '2'
                    case 51:        // '3'
                    case 52:        // '4'
                    case 53:        // '5'
                    case 54:        // '6'
                    case 55:        // '7'
                    case 56:        // '8'
                    case 57:        // '9'
                    case 65:        // 'A'
                    case 66:        // 'B'
                    case 67:        // 'C'
                    case 68:        // 'D'
                    case 69:        // 'E'
                    case 70:        // 'F'
                    case 71:        // 'G'
                    case 72:        // 'H'
                    case 73:        // 'I'
                    case 74:        // 'J'
                    case 75:        // 'K'
                    case 76:        // 'L'
                    case 77:        // 'M'
                    case 78:        // 'N'
                    case 79:        // 'O'
                    case 80:        // 'P'
                    case 81:        // 'Q'
                    case 82:        // 'R'
                    case 83:        // 'S'
                    case 84:        // 'T'
                    case 85:        // 'U'
                    case 86:        // 'V'
                    case 87:        // 'W'
                    case 88:        // 'X'
                    case 89:        // 'Y'
                    case 90:        // 'Z'
                    case 97:        // 'a'
                    case 98:        // 'b'
                    case 99:        // 'c'
                    case 100:       // 'd'
                    case 101:       // 'e'
                    case 102:       // 'f'
                    case 103:       // 'g'
                    case 104:       // 'h'
                    case 105:       // 'i'
                    case 106:       // 'j'
                    case 107:       // 'k'
                    case 108:       // 'l'
                    case 109:       // 'm'
                    case 110:       // 'n'
                    case 111:       // 'o'
                    case 112:       // 'p'
                    case 113:       // 'q'
                    case 114:       // 'r'
                    case 115:       // 's'
                    case 116:       // 't'
                    case 117:       // 'u'
                    case 118:       // 'v'
                    case 119:       // 'w'
                    case 120:       // 'x'
                    case 121:       // 'y'
                    case 122:       // 'z'
                        if (output != null)
                        {
                            output[j] = source[i];
                        }

                        j++;
                        break;

                    default:
                        break;
                }
            }

            return j;
        }

        public static int DecodeUuLine(byte[] source, int offset, int length, ref byte[] dest)
        {
            int total = 0;
            if (length == 0)
            {
                return total;
            }

            int lineLength = 0;
            int count = 0;
            ByteCursor cursor = (ByteCursor)source;
            cursor += offset;
            ByteCursor end = cursor.Clone();
            end += length;

            while (cursor.Position != end.Position)
            {
                byte value;
                byte[] quad = new byte[4];
                count = 0;
                do
                {
                    value = cursor.PeekByte();
                    cursor++;
                    if (value == 96)
                    {
                        value = 32;
                    }
                    else if (value == 13 || value == 10)
                    {
                        if (value == 13 && cursor.PeekByte() == 10)
                        {
                            cursor++;
                        }
                        if (cursor.PeekByte() == 0)
                        {
                            break;
                        }
                        lineLength = 0;
                    }
                    else if (value == 0)
                    {
                        break;
                    }

                    if (value > 32 || lineLength > 0)
                    {
                        value -= 32;
                        if (lineLength == 0)
                        {
                            lineLength = value;
                        }
                        else
                        {
                            quad[count] = value;
                            count++;
                        }
                    }
                } while (cursor < end && count < 4);

                if (dest != null)
                {
                    dest[total] = (byte) ((quad[0] << 2) + (quad[1] >> 4));
                    dest[total + 1] = (byte) ((quad[1] << 4) + (quad[2] >> 2));
                    dest[total + 2] = (byte) ((quad[2] << 6) + quad[3]);
                }

                total += 3;
            }

            return total;
        }

        public static int DecodeBase64Bytes(byte[] source, ref byte[] output)
        {
            if (source.Length < 3)
            {
                return 0;
            }

            byte[] chars = null;
            int charCount = CountBase64Bytes(source, ref chars);
            if (charCount < 3)
            {
                return 0;
            }

            chars = new byte[charCount];
            charCount = CountBase64Bytes(source, ref chars);

            int padding = 0;
            while (chars[charCount - padding - 1] == '=')
            {
                padding++;
            }

            int decodedLength = charCount * 3 / 4 - padding;
            if (output == null)
            {
                return decodedLength;
            }

            int readOffset = 0;
            int j = 0;
            byte[] quad = { 0, 0, 0, 0 };
            byte[] triple = { 0, 0, 0 };

            int index = 0;
            while (index < charCount / 4 - 1)
            {
                Buffer.BlockCopy(chars, readOffset, quad, 0, 4);
                DecodeBase64Block(quad, triple);
                readOffset += 4;
                Buffer.BlockCopy(triple, 0, output, j, 3);
                j += 3;
                index++;
            }

            quad = new byte[] { 0, 0, 0, 0 };
            Buffer.BlockCopy(chars, readOffset, quad, 0, 4);
            DecodeBase64Block(quad, triple);
            index = 0;
            while (index < 3 - padding)
            {
                output[index + j] = triple[index];
                index++;
            }

            return decodedLength;
        }

        private static void DecodeBase64Block(byte[] quad, byte[] triple)
        {
            uint j = 0;
            int k;
            for (k = 0; k < 4; ++k)
            {
                j = j << 6;
                if (quad[k] >= 65 && quad[k] <= 90)
                {
                    j += (uint) (quad[k] - 65);
                }
                else if (quad[k] >= 97 && quad[k] <= 122)
                {
                    j += (uint) (quad[k] - 97 + 26);
                }
                else if (quad[k] >= 48 && quad[k] <= 57)
                {
                    j += (uint) (quad[k] - 48 + 52);
                }
                else if (quad[k] == 43)
                {
                    j += 62;
                }
                else if (quad[k] == 47)
                {
                    j += 63;
                }
            }

            triple[2] = (byte) (j & 0xFF);
            j >>= 8;
            triple[1] = (byte) (j & 0xFF);
            j >>= 8;
            triple[0] = (byte) (j & 0xFF);
        }

        public static String EncodeHeaderChars(String v)
        {
            StringBuilder resultSb = new StringBuilder();
            int i = 0, j = v.Length;
            String _gtemp_1_ = ResourceStrings.LookupString("", 60177);

            for (; i < j; i++)
            {
                char c = v[i];
                if (_gtemp_1_.IndexOf(c) != -1)
                {
                    resultSb.Append(c);
                    continue;
                }

                ushort s16ch = System.Convert.ToUInt16(c);
                resultSb.Append(s16ch.ToString(ResourceStrings.LookupString("", 59459)));
            }

            return resultSb.ToString();
        }

        public static int DecodeQuotedPrintable(byte[] srcbytes, ref byte[] destbytes)
        {
            int i = 0,
             k = srcbytes.Length;
            for (int j = 0; j < k; )
            {
                byte byte0 = srcbytes[j++];
                switch (byte0)
                {
                    case 61:        // '='
                        if (j >= k)
                        {
                            return i;
                        }

                        byte0 = srcbytes[j++];
                        if (j >= k)
                        {
                            return i;
                        }

                        if (byte0 == 13 || byte0 == 10)
                        {
                            while (j < k && srcbytes[j] == 10)
                            {
                                j++;
                            }

                            if (j + 3 < k && srcbytes[j] == 46
                                && srcbytes[j + 1] == 46)
                            {
                                j++;
                            }
                        }
                        else
                        {
                            byte byte2 = HexDigitValue(byte0);
                            if (j >= k)
                            {
                                return i;
                            }

                            byte0 = srcbytes[j++];
                            if (j > k)
                            {
                                return i;
                            }

                            byte byte3 = HexDigitValue(byte0);
                            if (byte2 == 255 || byte3 == 255)
                            {
                                if (destbytes != null)
                                {
                                    destbytes[i++] = 0x3d; // '='
                                    destbytes[i++] =
                                        srcbytes[j - 2];
                                    destbytes[i++] =
                                        srcbytes[j - 1];
                                }
                                else
                                {
                                    i += 3;
                                }
                            }
                            else
                            {
                                byte2 = (byte) (byte2 << 4);
                                if (destbytes != null)
                                {
                                    destbytes[i] = (byte) (byte2 | byte3);
                                }

                                ++i;
                            }
                        }
                        break;

                    default:
                        if (destbytes != null)
                        {
                            destbytes[i] = byte0;
                        }

                        i++;
                        break;
                }
            }

            return i;
        }
        private static byte HexDigitValue(byte v)
        {
            byte j = v;
            const byte _C_ZERO_ = 48;
            const byte _C_NINE_ = 57; // '9';
            if (j >= _C_ZERO_ && j <= _C_NINE_)
            {
                return ((byte) (v - _C_ZERO_));
            }

            byte byte1 = v;
            if (byte1 >= 65 /*'A' */
                && byte1 <= 70 /*'F' */)
            {
                return ((byte) (v - 65 /*'A' */ + 10));
            }

            byte byte2 = v;
            if (byte2 >= 97 /*'a' */
                && byte2 <= 102 /*'f' */)
            {
                return ((byte) (v - 97 /*'a' */ + 10));
            }
            if (v == 0x3d)
            {
                return 255;
            }

            return 255;
        }
        public static String BytesToUnicodeString(byte[] abyte0)
        {
            StringBuilder stringbuffer = new StringBuilder();
            int i = 0;
            int j = abyte0.Length;
            while (i < j)
            {
                byte byte0 = abyte0[i++];
                int k = (int) byte0;
                int l = 0;
                if (i < j)
                {
                    l = abyte0[i];
                    i++;
                }

                k <<= 8;
                k += l;
                stringbuffer.Append(System.Convert.ToChar(k));
            }
            return stringbuffer.ToString();
        }

        public static Task<String> EncodeBase64TextAsync(String text, Encoding encoding)
        {
            return Task<String>.Factory.StartNew(()
                => Convert.ToBase64String(encoding.GetBytes(text)));
        }

        public static String GenerateMessageId(String domainOrAddress, MailStyle style, long ticks, int seed)
        {
            String hashInput = String.Format(ResourceStrings.LookupString("", 59348), ticks, seed);
            Byte[] data = System.Text.Encoding.UTF8.GetBytes(hashInput);
            HashAlgorithmProvider md5 = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Md5);
            CryptographicHash hasher = md5.CreateHash();
            hasher.Append(CryptographicBuffer.CreateFromByteArray(data));
            Byte[] hash = null;
            CryptographicBuffer.CopyToByteArray(hasher.GetValueAndReset(), out hash);
            StringBuilder hex = new StringBuilder();
            foreach (var item in hash)
            {
                hex.Append(item.ToString(ResourceStrings.LookupString("", 61115)));
            }
            String seedText = seed.ToString(ResourceStrings.LookupString("", 61798));
            hex.Remove(24, 3);
            hex.Insert(24, seedText);
            String id;
            switch (style)
            {
                case MailStyle.EASendMailStyle: // the first style; MailStyle has no member "Sender"
                    {
                        id = hex.ToString();
                        return String.Format(ResourceStrings.LookupString("", 59658), id, domainOrAddress);
                    }
                case MailStyle.OutlookExpressStyle:
                    {
                        hex[0] = '0';
                        hex[1] = '0';
                        hex[12] = (Char)36; //'$'
                        hex[21] = (Char)36; //'$'
                        hex[22] = '0';
                        hex[23] = '0';
                        hex.Remove(30, hex.Length - 30);
                        id = hex.ToString();
                        return String.Format(ResourceStrings.LookupString("", 59658),
                            id, domainOrAddress);
                    }
                case MailStyle.OutlookStyle:
                    hex.Remove(28, hex.Length - 28);
                    String trimmed = hex.ToString();
                    hex.Remove(0, hex.Length);
                    for (int i = 0; i < trimmed.Length; ++i)
                    {
                        int s16ch = trimmed[i];
                        if (s16ch >= 48 && s16ch <= 57)
                        {
                            s16ch = 103 + s16ch - 48;
                        }
                        hex.Append(Convert.ToChar(s16ch));
                    }
                    id = hex.ToString();
                    return String.Format(ResourceStrings.LookupString("", 59977),
                        id.ToUpper(), domainOrAddress);
            }
            return "";
        }
    }
}
