/*
 * Wraps one SmtpServer2 settings object behind public properties whose get and set pass straight
 * through to it, so OriginalPort is the only state kept beside it; a static check spots a host
 * name ending in a three-digit port.
 */
namespace CalsaFen
{
    /// <summary>
    /// The public server description holds its settings in SmtpServer2, the implementation the
    /// SMTP client reads; the properties below forward to it.
    /// </summary>
    public sealed partial class SmtpServer
    {
        /// <summary>
        /// Created once per instance with an empty name and 25, and readonly, so this one object
        /// backs every property for the wrapper's life.
        /// </summary>
        internal readonly SmtpServer2 Settings = new SmtpServer2("", 25);

        /// <summary>
        /// Kept apart from Settings, so setting Port leaves it unchanged.
        /// </summary>
        internal int OriginalPort { get; set; }

        /// <summary>True when the name ends in ":" and a three-digit port, as "host:587".</summary>
        private static bool IsPort(string server)
        {
            // For "relay.local:587" n is 15 and the last four characters are ":587", giving true;
            // "relay.local:25" gives false because its fourth-last character is 'l'. A name
            // shorter than four characters indexes out of range, so callers must rule those out.
            int n = server.Length;
            return server[n - 4] == ':' && char.IsDigit(server[n - 3]) && char.IsDigit(server[n - 2]) && char.IsDigit(server[n - 1]);
        }

        public string Server { get { return Settings.Server; } set { Settings.Server = value; } }

        public int Port { get { return Settings.Port; } set { Settings.Port = value; } }

        public string User { get { return Settings.User; } set { Settings.User = value; } }

        public string Password { get { return Settings.Password; } set { Settings.Password = value; } }

        public ConnectionMode ConnectType { get { return Settings.ConnectType; } set { Settings.ConnectType = value; } }

        public AuthMethod AuthType { get { return Settings.AuthType; } set { Settings.AuthType = value; } }

        public ServerProtocol Protocol { get { return Settings.Protocol; } set { Settings.Protocol = value; } }

        public string HeloDomain { get { return Settings.HeloDomain; } set { Settings.HeloDomain = value; } }

        public bool EHLO { get { return Settings.EHLO; } set { Settings.EHLO = value; } }

        public string MailFrom { get { return Settings.MailFrom; } set { Settings.MailFrom = value; } }

        public DsnNotifyOptions DeliveryNotification { get { return Settings.DeliveryNotification; } set { Settings.DeliveryNotification = value; } }

        public bool PIPELINING { get { return Settings.PIPELINING; } set { Settings.PIPELINING = value; } }
    }
}
