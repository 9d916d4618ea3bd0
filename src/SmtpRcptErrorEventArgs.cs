/*
 * Stores an Error string, a Rcpt string and a SendNext flag as plain read-write properties with no
 * checks. Each value comes back as it was set, and until set the strings are null and the flag is
 * false.
 */
using System;

namespace CalsaFen
{

   [Windows.Foundation.Metadata.MarshalingBehavior(Windows.Foundation.Metadata.MarshalingType.Agile)]
   [Windows.Foundation.Metadata.Threading(Windows.Foundation.Metadata.ThreadingModel.Both)]
   [Windows.Foundation.Metadata.Activatable(117637121u)]
   [Windows.Foundation.Metadata.Version(117637121u)]
   internal sealed class SmtpRcptErrorEventArgs : CalsaFen.ISmtpRcptErrorEventArgsClass
   {
      private string error;
      private string rcpt;
      private bool sendNext;

      public string Error
      {
         get
         {
            return error;
         }

         set
         {
            error = value;
         }
      }

      public string Rcpt
      {
         get
         {
            return rcpt;
         }

         set
         {
            rcpt = value;
         }
      }

      /// <summary>
      /// The only member here that isn't text: a bool that any holder of the object can set or
      /// read.
      /// </summary>
      public bool SendNext
      {
         get
         {
            return sendNext;
         }

         set
         {
            sendNext = value;
         }
      }
   }
}
