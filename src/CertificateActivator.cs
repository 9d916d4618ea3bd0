/*
 * Declares an activatable class that implements ICertificateClass and adds no members of its own.
 */
using System.Runtime.CompilerServices;

namespace CalsaFen
{
    [Windows.Foundation.Metadata.ActivatableAttribute(117637123u)]
    [Windows.Foundation.Metadata.VersionAttribute(117637123u)]
    internal sealed class CertificateActivator : ICertificateClass
    {
    }
}
