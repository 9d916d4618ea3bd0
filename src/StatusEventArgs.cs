/*
 * Carries one Status string in a read-write property that stores whatever is assigned, including
 * null, and returns it unchanged.
 */
using System;

namespace CalsaFen
{

   [Windows.Foundation.Metadata.MarshalingBehavior(Windows.Foundation.Metadata.MarshalingType.Agile)]
   [Windows.Foundation.Metadata.Threading(Windows.Foundation.Metadata.ThreadingModel.Both)]
   [Windows.Foundation.Metadata.Activatable(117637121u)]
   [Windows.Foundation.Metadata.Version(117637121u)]
   public sealed class StatusEventArgs : CalsaFen.ISmtpStatusEventArgsClass
   {
      private string status;

      public string Status
      {
         get
         {
            return status;
         }

         set
         {
            status = value;
         }
      }
   }
}
