using System;

namespace EASendMail
{
    /// <summary>
    /// Enumerate DeliveryNotificationOptions values
    /// </summary>
    [FlagsAttribute]
    public enum DeliveryNotificationOptions {
        /// <summary>
        /// No notification
        /// </summary>
        None       = 0x0,
        /// <summary>
        /// Notify me if the message was sent successfully
        /// </summary>
        OnSuccess  = 0x2,
        /// <summary>
        /// Notify me if the message failed to deliver
        /// </summary>
        OnFailure  = 0x4,
        /// <summary>
        /// Notify me if the message is delayed for delivery
        /// </summary>
        Delay      = 0x8,
        /// <summary>
        /// Never notify me
        /// </summary>
        Never      = 0x10
    };
}
