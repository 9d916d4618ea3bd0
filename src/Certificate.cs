/*
 * Declares a certificate class that holds no data and has only a parameterless constructor.
 */
namespace CalsaFen
{
	public sealed class Certificate
	{
        public Certificate()
        {
        }
	}
}
