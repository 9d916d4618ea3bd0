/*
 * Carries two counts, Sent and Total, in read-write int properties that store any value. Nothing
 * here keeps Sent at or below Total or non-negative, so a caller that divides Sent by Total has to
 * handle a Total of 0.
 */
using System;

namespace CalsaFen
{

   [global::Windows.Foundation.Metadata.MarshalingBehavior(Windows.Foundation.Metadata.MarshalingType.Agile)]
   [global::Windows.Foundation.Metadata.Threading(Windows.Foundation.Metadata.ThreadingModel.Both)]
   [global::Windows.Foundation.Metadata.Activatable(117637121u)]
   [global::Windows.Foundation.Metadata.Version(117637121u)]
   internal sealed class TransferProgressEventArgs : global::CalsaFen.ISmtpDataStreamEventArgsClass
   {
      private int sent;
      private int total;

      public int Sent
      {
         get
         {
            return sent;
         }

         set
         {
            sent = value;
         }
      }

      public int Total
      {
         get
         {
            return total;
         }

         set
         {
            total = value;
         }
      }

   }
}
