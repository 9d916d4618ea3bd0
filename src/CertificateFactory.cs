/*
 * An activatable type that has only an empty constructor and holds no state.
 */
using System;
using Windows.Foundation.Metadata;

namespace CalsaFen
{
	[ActivatableAttribute(117440515u)]
	[global::Windows.Foundation.Metadata.Version(117440515u)]
	internal sealed class CertificateFactory : ICertificateClass
	{
		public CertificateFactory()
			: base()
		{
		}
	}
}
