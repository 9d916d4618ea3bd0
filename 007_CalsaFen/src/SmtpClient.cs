// SmtpClient.cs: The class represents SMTP client to send email.

using System;
using System.Runtime.InteropServices;
using Windows.Foundation;
using Windows.Security.Cryptography.Certificates;
using Windows.Storage.Streams;

namespace CalsaFen
{
    [Guid("20cd25d6-1fcf-4b02-9fa7-c12e25b69ea9")]
    public interface ISmtpClientClass
    {
    }

    /// <summary>
    /// The class represents SMTP client to send email.
    /// </summary>
    public sealed partial class SmtpClient :
        ISmtpClientClass
    {       
        /// <summary>
        /// Close
        /// </summary>
        public void Close()
        {
            // Close only calls Quit, so closing and quitting end the session the same way.
            Quit();
        }      
    }
}
