using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using EASendMailSvcAgent;
using MailServiceStandIn;
using Xunit;

namespace CalsaFen.Tests
{
    // The agent's pipe name is fixed, so every test that uses it stays in this class (run one
    // after another), each against its own stand-in service and folder.
    public class PipeAgentTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "pipe-agent-" + Guid.NewGuid().ToString("N"));
        readonly MailService service;

        public PipeAgentTests()
        {
            service = new MailService(folder, "alpha");
            service.Start();
        }

        public void Dispose()
        {
            service.Dispose();
            Directory.Delete(folder, true);
        }

        byte[] Received() => File.ReadAllBytes(Directory.GetFiles(folder).Single());

        [Fact]
        public void SendHandsTheBytesToTheInstance()
        {
            // More than one 8194-byte write, every byte value.
            byte[] data = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();
            new Agent().Send("alpha", data);
            Assert.Equal(data, Received());
        }

        [Fact]
        public void SendDecodesBase64Text()
        {
            // 100 bytes: two '=' of padding; line breaks in the text are skipped.
            byte[] data = Enumerable.Range(0, 100).Select(i => (byte)(i * 37)).ToArray();
            new Agent().Send("", Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks));
            Assert.Equal(data, Received());
        }

        [Fact]
        public void RefusalsAndFailuresAreReported()
        {
            var e = Assert.Throws<Exception>(() => new Agent().Send("beta", new byte[] { 1, 2, 3 }));
            Assert.Equal("Invalid instance name", e.Message);
            e = Assert.Throws<Exception>(() => new Agent().Send("alpha", "*?!"));
            Assert.Equal("Invalid Base64 Data!", e.Message);
            Assert.Empty(Directory.GetFiles(folder));

            service.Dispose();
            var w = Assert.Throws<Win32Exception>(() => new Agent().Send("", new byte[] { 1 }));
            Assert.Equal(2, w.NativeErrorCode); // ERROR_FILE_NOT_FOUND: no service listens
        }
    }
}
