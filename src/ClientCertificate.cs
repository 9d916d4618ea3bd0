/*
 * Declares an empty sealed type with no members; every MailAddress2 holds an instance of it.
 */
namespace CalsaFen
{
    public sealed class ClientCertificate
	{
	}
}
