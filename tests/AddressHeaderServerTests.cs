/*
 * Checks the mail value types without any network: SmtpServer parsing, printing and validation,
 * MailAddress and AddressCollection parsing and printing, and HeaderItem and HeaderCollection
 * lookups and edits. Each test compares printed text, so the spacing, separators and CRLF endings
 * in the expected strings are part of what is checked.
 */
using System;
using CalsaFen;
using Xunit;

namespace CalsaFen.Tests
{
    public class AddressHeaderServerTests
    {
        [Fact]
        public void DescribesAServer()
        {
            // Port 465 switches the mode to ConnectSSLAuto, which the conversation string shows as
            // a trailing " SSL". The reverse also holds: a trailing SSL with no port gives 465,
            // while a bare host gets 25.
            SmtpServer server = SmtpServer.FromString("mail.example.com:465");
            Assert.Equal("mail.example.com", server.Server);
            Assert.Equal(465, server.Port);
            Assert.Equal(ConnectionMode.ConnectSSLAuto, server.ConnectType);
            Assert.Equal("mail.example.com:465 SSL", server.ToConversationString());
            Assert.Equal(465, SmtpServer.FromString("mail.example.com SSL").Port);

            SmtpServer plain = new SmtpServer("localhost", 2525) { User = "u", Password = "p", ConnectType = ConnectionMode.ConnectSTARTTLS };
            Assert.Equal("localhost:2525", plain.ToConversationString());
            Assert.Equal(ConnectionMode.ConnectSTARTTLS, plain.Settings.ConnectType);
            Assert.Equal("u", plain.Settings.User);
            plain.Validate();
            Assert.Equal(25, new SmtpServer("mail.example.com").Port);
        }

        [Fact]
        public void ServerErrorsAreReported()
        {
            // Parsing fails at once on a non-numeric port or a blank string, but an empty host or
            // a negative port is only caught by Validate.
            Assert.Throws<FormatException>(() => SmtpServer.FromString("host:abc"));
            Assert.Throws<ArgumentException>(() => SmtpServer.FromString("  "));
            Assert.Throws<ArgumentException>(() => new SmtpServer("", 25).Validate());
            Assert.Throws<ArgumentException>(() => new SmtpServer("host", -1).Validate());
        }

        [Fact]
        public void ParsesAndFormatsOneAddress()
        {
            MailAddress named = MailAddress.FromString("Tom Smith <tom@example.com>");
            Assert.Equal("Tom Smith <tom@example.com>", named.ToString());
            Assert.Equal("<tom@example.com>", named.ToRcptToString());
            Assert.Equal("example.com", named.GetAddressDomain());
            Assert.Equal("ann@example.org", new MailAddress("ann@example.org").ToString());
            Assert.Equal("Ann <ann@example.org>", new MailAddress("Ann", "ann@example.org").ToString());
            // An address with no @, or with two, gives an empty domain rather than an error.
            Assert.Equal("", new MailAddress("not-an-address").GetAddressDomain());
            Assert.Equal("", new MailAddress("a@b@c").GetAddressDomain());
        }

        [Fact]
        public void ParsesAddressListsWithNamesAndSeparators()
        {
            // Both ';' and ',' separate entries, except inside a quoted display name, so "Smith,
            // Tom" stays one name. The trailing comma in Add adds no empty entry, which gives 3
            // items, and printing drops the quotes.
            AddressCollection list = new AddressCollection("\"Smith, Tom\" <tom@example.com>; ann@example.org");
            list.Add("Bob <bob@example.net>,");
            Assert.Equal(3, list.Count);
            Assert.Equal("Smith, Tom <tom@example.com>", list[0].ToString());
            Assert.Equal("ann@example.org, Bob <bob@example.net>", list.ToString(1, 2));
            Assert.Equal("Smith, Tom <tom@example.com>, ann@example.org, Bob <bob@example.net>", list.ToString());
            Assert.Empty(new AddressCollection(" ; , "));
        }

        [Fact]
        public void ReadsAndEditsHeaders()
        {
            HeaderItem type = HeaderItem.FromString("Content-Type: text/plain; charset=\"utf-8\"; format=flowed");
            Assert.Equal("utf-8", type.SubValue("charset"));
            Assert.Equal("", type.SubValue("name"));
            Assert.Equal("X-A: 1", new HeaderItem("X-A", "1", true).ToString());
            Assert.Equal(": ", new HeaderItem("no colon here").ToString());

            HeaderCollection headers = new HeaderCollection();
            headers.Add("Subject: hello");
            headers.Add("X-Mailer", "test");
            headers.Add(type);
            headers.ReplaceHeader("Subject", "changed");
            headers.ReplaceHeader("X-New: added");
            // Key lookups ignore case. SearchKey gives 1 because X-Mailer was the second header
            // added, and -1 after its removal.
            Assert.Equal("changed", headers.GetValueOfKey("subject"));
            Assert.Equal(1, headers.SearchKey("X-Mailer"));
            headers.RemoveKey("X-Mailer");
            Assert.Equal(-1, headers.SearchKey("X-Mailer"));
            Assert.Equal("", headers.GetValueOfKey("X-Absent"));
            // Content-Type prints with one space after the colon. The header added through the
            // one-argument ReplaceHeader keeps the space after its colon as part of the value, so
            // it prints with two. Once X-Mailer is gone, index 2 holds X-New, the only header
            // ToString(2, 2) gives.
            Assert.Equal("Subject: changed\r\nContent-Type: text/plain; charset=\"utf-8\"; format=flowed\r\nX-New:  added\r\n", headers.ToString());
            Assert.Equal("X-New:  added\r\n", headers.ToString(2, 2));
        }
    }
}
