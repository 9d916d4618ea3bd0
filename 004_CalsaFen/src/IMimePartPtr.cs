using Windows.Foundation;

namespace CalsaFen
{
	/// <summary>
	/// Every MIME part can be saved to a file asynchronously.
	/// </summary>
	public interface IMimePartPtr
	{
		Windows.Foundation.IAsyncAction SaveAsAsync([System.Runtime.InteropServices.In] string fileName, [System.Runtime.InteropServices.In] bool bOverwrite);
	}
}
