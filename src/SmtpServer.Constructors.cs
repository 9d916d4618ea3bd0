using System;
using CalsaFen;

namespace CalsaFen
{
    public sealed partial class SmtpServer
    {
#if REPEATED_IN_007
        /// <summary>
        /// Text without a colon goes to the single-argument constructor. "host:587" gives port 587.
        /// A port that is not numeric makes Int32.Parse throw. Empty input gives the name
        /// "__INVALID__".
        /// </summary>
        public static SmtpServer FromString(string v)
        {
            if (v == null || v.Length == 0)
            {
                return new SmtpServer("__INVALID__");
            }

            string[] parts = v.Split(':');
            if (parts.Length < 2)
            {
                return new SmtpServer(v);
            }

            return new SmtpServer(parts[0], Int32.Parse(parts[1]));
        }

#endif
        /// <summary>
        /// When IsPort accepts the name and it is at least 5 characters long, the port comes from
        /// its last three characters. Otherwise the port is 25, as it is when parsing fails.
        /// </summary>
        public SmtpServer(string server)
        {
            this.Server = server;

            if (server.Length < 5 || !IsPort(server))
            {
                this.Port = 25;
                this.OriginalPort = this.Port;
            }
            else
            {
                try
                {
                    this.Port = Int32.Parse(server.Substring(server.Length - 3, 3));
                    this.OriginalPort = this.Port;
                }
                catch
                {
                    this.Port = 25;
                    this.OriginalPort = this.Port;
                }
            }
        }

        public SmtpServer(string server, int port)
        {
            this.Server = server;
            this.Port = port;
            this.OriginalPort = this.Port;
        }

#if REPEATED_IN_007
        public string ToConversationString()
        {
            return "smtp://" + this.Server + ":" + this.Port + "/";
        }
#endif
    }
}
