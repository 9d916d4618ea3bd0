// The Windows Runtime class interfaces that the implementation classes declare and that no
// projection file holds. They carry no members the code calls.
namespace CalsaFen
{
    internal interface ISmtpStatusEventArgsClass { }

    internal interface ISmtpDataStreamEventArgsClass { }

    internal interface ISmtpRcptErrorEventArgsClass { }

    internal interface IAddressCollectionClass { }

    internal interface IAddressCollectionFactory { }

    internal interface IHeaderCollectionClass { }

    internal interface ICertificateClass { }

    internal interface IAttachmentClass { }
}
