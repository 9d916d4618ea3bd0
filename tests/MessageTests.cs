/*
 * Checks that building a SmtpMail fails in the licence check's type initializer. It also checks
 * how MimePart2 decodes a body it has read and re-encodes it when its transfer encoding changes.
 */
using System;
using System.Text;
using CalsaFen;
using Xunit;

namespace CalsaFen.Tests
{
    public class MessageTests
    {
        [Fact]
        public void ComposingAMailStopsAtTheLicenceCheck()
        {
            // The licence check's own strings are hidden behind a resource that is not shipped,
            // so no code passes it.
            TypeInitializationException error = Assert.Throws<TypeInitializationException>(() => new SmtpMail("TryIt"));
            Assert.Equal("CalsaFen.ContentLoader", error.TypeName);
            Assert.Contains("IsValidLicenseLength", error.StackTrace);
        }

        [Fact]
        public void BodyPartsDecodeWhatTheyReadAndEncodeAsAsked()
        {
            MimePart2 part = new MimePart2();
            // The encoding is read back from this header, whose value is matched regardless of
            // case, and the soft break "=\r\n" vanishes when the body is decoded.
            part.Headers.ReplaceHeader("Content-Transfer-Encoding", "Quoted-Printable");
            part.encodedBytes = Encoding.ASCII.GetBytes("caf=C3=A9 au =\r\nlait");
            Assert.Equal("caf\u00e9 au lait", Encoding.UTF8.GetString(part.UnencodeContent));
            Assert.Equal(BodyEncoding.EncodingQuotedPrintable, part.TransferEncoding);

            // Switching to base64 encodes the decoded content anew and rewrites the header in
            // lower case.
            part.TransferEncoding = BodyEncoding.EncodingBase64;
            Assert.Equal("base64", part.Headers.GetValueOfKey("Content-Transfer-Encoding"));
            Assert.Equal("Y2Fmw6kgYXUgbGFpdA==", Encoding.ASCII.GetString(part.EncodedContent));

            MimePart2 text = new MimePart2();
            text.UnencodeContent = Encoding.ASCII.GetBytes(new string('x', 70) + " " + new string('y', 10));
            text.TransferEncoding = BodyEncoding.Encoding7bit;
            // 7bit wraps the 81-character line at its space, which stays at the end of the first
            // line before the CRLF.
            Assert.Equal(new string('x', 70) + " \r\n" + new string('y', 10), Encoding.ASCII.GetString(text.EncodedContent));
        }
    }
}
