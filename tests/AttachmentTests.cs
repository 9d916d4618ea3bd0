/*
 * Covers attachments and MIME part encoding: loading a file into an Attachment and saving it back,
 * re-encoding a part's body when its transfer encoding changes, finding attachments by name in a
 * part list, and the MimeHelper base64, quoted-printable and encoded-word routines. Each decode is
 * called twice: first with a null buffer to learn the output length, then with an array of that
 * size to fill.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CalsaFen;
using Xunit;

namespace CalsaFen.Tests
{
    public class AttachmentTests
    {
        /// <summary>
        /// Each file test gets its own uniquely named temp folder, which its finally block removes.
        /// </summary>
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "calsafen-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static byte[] Decode(byte[] encoded)
        {
            byte[] output = null;
            output = new byte[MimeHelper.DecodeBase64Bytes(encoded, ref output)];
            MimeHelper.DecodeBase64Bytes(encoded, ref output);
            return output;
        }

        [Fact]
        public async Task LoadsAFileAndSavesTheSameBytes()
        {
            byte[] content = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            string name = "report-" + Guid.NewGuid().ToString("N") + ".pdf";
            // A name without a folder is looked up in the application's folder.
            File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, name), content);
            string folder = NewFolder();
            try
            {
                Attachment attachment = new Attachment();
                await attachment.LoadAsync(name);
                string saved = Path.Combine(folder, "copy.pdf");
                // Overwrite false is enough for this first save because copy.pdf does not exist
                // yet.
                await attachment.SaveAsAsync(saved, false);
                Assert.Equal(content, File.ReadAllBytes(saved));

                Assert.Equal(name, attachment.ToString());
                string mime = attachment.Part.ToString();
                // The media type follows the .pdf extension, and the name and filename parameters
                // are folded onto a tab-indented continuation line.
                Assert.Contains("Content-Type: application/pdf;\r\n\tname=\"" + name + "\"", mime);
                Assert.Contains("Content-Disposition: attachment;\r\n\tfilename=\"" + name + "\"", mime);
                Assert.Contains("Content-Transfer-Encoding: base64", mime);
                // EncodedContent, read through the IMimePartPtr interface, is the base64 body, and
                // decoding it must give back the file's bytes.
                byte[] encoded = ((IMimePartPtr)attachment).EncodedContent;
                Assert.Equal(content, Decode(encoded));

                // An existing file is refused unless overwrite is asked for.
                await Assert.ThrowsAnyAsync<Exception>(async () => await attachment.SaveAsAsync(saved, false));
                await attachment.SaveAsAsync(saved, true);
            }
            finally
            {
                File.Delete(Path.Combine(AppContext.BaseDirectory, name));
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AReadPartKeepsItsContentWhenItsEncodingChanges()
        {
            // As a loaded message leaves it: the base64 text as read, under its base64 header.
            MimePart part = new MimePart();
            part.EncodedBytes = Encoding.ASCII.GetBytes("Y2Fmw6kgYXUgbGFpdA==");
            // Setting TransferEncoding decodes the stored base64 body, re-encodes it as
            // quoted-printable and rewrites the Content-Transfer-Encoding header. The two UTF-8
            // bytes of é become =C3=A9, while the decoded content stays the same.
            part.TransferEncoding = BodyEncoding.EncodingQuotedPrintable;
            Assert.Equal("quoted-printable", part.Headers.GetValueOfKey("Content-Transfer-Encoding"));
            Assert.Equal("caf=C3=A9 au lait", Encoding.ASCII.GetString(part.EncodedContent));
            Assert.Equal("caf\u00e9 au lait", Encoding.UTF8.GetString(part.UnencodeContent));
        }

        [Fact]
        public void PartListsFindAttachmentsByNameIgnoringCase()
        {
            Attachment notes = new Attachment();
            notes.Load("Notes.txt", Encoding.ASCII.GetBytes("hello"));
            Assert.Equal("Notes.txt", notes.ToString());
            MimePartCollection parts = new MimePartCollection();
            parts.Add(new Attachment());
            parts.Add(notes);
            Assert.Equal(2, parts.Count);
            Assert.Same(notes, parts[1]);
            // ExistAttachment gives the index of the attachment whose name matches regardless of
            // case, or -1. The unnamed attachment at index 0 does not match.
            Assert.Equal(1, parts.ExistAttachment("NOTES.TXT"));
            Assert.Equal(-1, parts.ExistAttachment("other.txt"));
        }

        [Fact]
        public void Base64IsWrappedAndSkipsForeignBytesWhenDecoded()
        {
            byte[] data = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
            // 200 bytes make 268 base64 characters (67 groups of 4). The text therefore wraps into
            // three full 76-character lines and a last line of 40, the only one allowed to be
            // shorter.
            string text = Encoding.ASCII.GetString(MimeHelper.EncodeBase64Lines(data, 76, "\r\n"));
            string[] lines = text.Split("\r\n");
            Assert.All(lines.Take(lines.Length - 1), l => Assert.Equal(76, l.Length));
            // The spaces and '*' inserted after each line break are not base64 characters, and the
            // decoder skips them.
            Assert.Equal(data, Decode(Encoding.ASCII.GetBytes(text.Replace("\r\n", "\r\n  *"))));
        }

        [Fact]
        public void QuotedPrintableEscapesAndSoftBreaks()
        {
            byte[] text = Encoding.UTF8.GetBytes(new string('a', 80) + " caf\u00e9 =\r\nend ");
            string encoded = MimeHelper.EncodeQuotedPrintable(text, 76, "\r\n", HeaderEncodingMode.EncodingText);
            // The 80 a's are cut after 75 with a soft-break "=", which keeps the line at 76
            // characters. é becomes =C3=A9 and the literal '=' becomes =3D. The space before that
            // '=' stays plain because text follows it, and the CRLF is kept as a hard break. Only
            // the final space, with nothing after it, is escaped as =20.
            Assert.Equal(new string('a', 75) + "=\r\naaaaa caf=C3=A9 =3D\r\nend=20", encoded);
            byte[] decoded = null;
            decoded = new byte[MimeHelper.DecodeQuotedPrintable(Encoding.ASCII.GetBytes(encoded), ref decoded)];
            MimeHelper.DecodeQuotedPrintable(Encoding.ASCII.GetBytes(encoded), ref decoded);
            Assert.Equal(text, decoded);
        }

        [Fact]
        public void NonAsciiHeadersBecomeEncodedWords()
        {
            Assert.Equal("plain", MimeHelper.EncodeMimeHeader("plain", "utf-8", TransferEncoding.EncodingAuto));
            string word = MimeHelper.EncodeMimeHeader("Gr\u00fc\u00dfe", "utf-8", TransferEncoding.EncodingAuto);
            // In auto mode, plain ASCII comes back unchanged and non-ASCII text becomes a base64
            // (B) word. The quoted-printable (Q) form writes the space as '_'.
            Assert.Equal("=?utf-8?B?R3LDvMOfZQ==?=", word);
            Assert.Equal("=?utf-8?Q?Gr=C3=BC=C3=9Fe_2?=", MimeHelper.EncodeMimeHeader("Gr\u00fc\u00dfe 2", "utf-8", TransferEncoding.EncodingQuotedPrintable));
            // Decoding joins both encoded words and keeps the plain " and " between them.
            Assert.Equal("Gr\u00fc\u00dfe and Gr\u00fc\u00dfe 2", MimeHelper.DecodeMimeHeader((ByteCursor)(word + " and =?utf-8?Q?Gr=C3=BC=C3=9Fe_2?="), "utf-8"));
            // Sixty é are 120 UTF-8 bytes, too many for one word of at most 75 characters. The
            // header is therefore split into several words joined by FoldSeparator, and decoding
            // rejoins them.
            string longWords = MimeHelper.EncodeMimeHeader(new string('\u00e9', 60), "utf-8", TransferEncoding.EncodingBase64);
            Assert.All(longWords.Split(MimeHelper.FoldSeparator), w => Assert.True(w.Length <= 75));
            Assert.Equal(new string('\u00e9', 60), MimeHelper.DecodeMimeHeader((ByteCursor)longWords, "utf-8"));
        }
    }
}
