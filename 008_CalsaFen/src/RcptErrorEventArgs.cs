/*
 * Carries one recipient failure: the recipient, the error text and a SendNext flag, each read and
 * written through get_/put_ method pairs rather than properties. SendNext starts false; Error and
 * Rcpt start null.
 */
using System;

namespace CalsaFen
{
    internal sealed class
       RcptErrorEventArgs
        : ISmtpRcptErrorEventArgsClass
    {

        private String fError;
        private String fRcpt;
        private bool fSendNext = false;

        public String get_Error()
        {
            return fError;
        }

        public void put_Error(String value)
        {
            fError = value;
        }

        public String get_Rcpt()
        {
            return fRcpt;
        }

        public void put_Rcpt(String value)
        {
            fRcpt = value;
        }

        public bool get_SendNext()
        {
            return fSendNext;
        }
        public void put_SendNext(bool value)
        {
            fSendNext = value;
        }
    }
}
