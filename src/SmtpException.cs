using System;
using Windows.Networking.Sockets;

namespace CalsaFen
{
    /// <summary>
    /// Always carries this fixed message; no constructor takes custom text.
    /// </summary>
    internal sealed class OperationCancelledException : Exception
    {
        public OperationCancelledException()
        {
        }

        public override string Message
        {
            get
            {
                return "Operation was cancelled!";
            }
        }
    }

    /// <summary>
    ///  SmtpClient exception
    /// </summary>
    internal sealed class SmtpException : Exception
    {
        private SmtpServer2 m_ExtInfo;
        /// <summary>
        /// The string fields start empty, so their getters return "" rather than null until set.
        /// ErrorInfo alone stays null until assigned.
        /// </summary>
        private string m_sErrorCode = "";
        private string m_sMessageText = "";
        private string m_sHelp = "";
        private string m_sContext = "";

        /// <summary>
        ///  SmtpClient exception
        /// </summary>
        public SmtpException(string s, string v)
        {
            m_sErrorCode = s;
            m_sMessageText = v;
        }

        /// <summary>
        /// Error code
        /// </summary>
        public string ErrorCode
        {
            get
            {
                return m_sErrorCode;
            }
            set
            {
                m_sErrorCode = value;
            }
        }

        /// <summary>
        /// Exception message text
        /// </summary> 	 
        public override string Message
        {
            // The base constructor gets no message, so this override is the only source of Message
            // text.
            get
            {
                return m_sMessageText;
            }
        }
        /// <summary>
        /// Exception message text
        /// </summary>
        public string ResponseText
        {
            get
            {
                return m_sMessageText;
            }
            // Shares the field behind Message, so assigning here also changes what Message
            // returns.
            set
            {
                m_sMessageText = value;
            }
        }

        /// <summary>
        /// Help information about the error
        /// </summary>
        public string ServerHint
        {
            get
            {
                return m_sHelp;
            }
            set
            {
                m_sHelp = value;
            }
        }

        public SmtpServer2 ErrorInfo
        {
            get
            {
                return m_ExtInfo;
            }
            set
            {
                m_ExtInfo = value;
            }
        }

        public string Context
        {
            get
            {
                return m_sContext;
            }
            set
            {
                m_sContext = value;
            }
        }

        /// <summary>
        /// What the client set when it threw: the conversation so far, a copy of the server
        /// settings and the last command sent.
        /// </summary>
        public string Conversation { get; set; } = "";
        public SmtpServer2 Server { get; set; }
        public string Command { get; set; } = "";

    }
}
