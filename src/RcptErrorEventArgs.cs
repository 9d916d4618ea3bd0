/*
 * Carries the Rcpt, Error and SendNext values of an event argument through explicit get_/put_
 * method pairs rather than properties. Each getter returns only what the matching put_ stored;
 * until then both strings are null and SendNext is false.
 */
using System;
using System.Runtime.CompilerServices;

namespace CalsaFen
{
    [Windows.Foundation.Metadata.VersionAttribute(117637123u)]
    [Windows.Foundation.Metadata.ActivatableAttribute(117637123u)]
    public sealed class RcptErrorEventArgs : ISmtpRcptErrorEventArgsClass
    {
        string m_error;
        public string get_Error()
        {
            return m_error;
        }

        public void put_Error(String value)
        {
            m_error = value;        
        }

        string m_rcpt;
        public string get_Rcpt()
        {
            return m_rcpt;
        }

        public void put_Rcpt(String value)
        {
            m_rcpt = value;
        }

        bool m_sendnext;
        public bool get_SendNext()
        {
            return m_sendnext;
        }

        public void put_SendNext(Boolean value)
        {
            m_sendnext = value;
        }
    }
}
