using System;
using System.Text;
using Windows.Foundation;

namespace CalsaFen
{
    public sealed partial class SmtpMail
    {
        /// <summary>
        /// Load EML/MIME email message asynchronously
        /// </summary>
        /// <param name="fileName">The file name to be loaded</param>
        /// <returns></returns>
        [Windows.Foundation.Metadata.DefaultOverload]
        public IAsyncAction LoadMessageAsync(string fileName)
        {
            // The file is always read as UTF-8 on a thread-pool worker; failures surface through
            // the returned action.
            return Windows.System.Threading.ThreadPool.RunAsync((workItem) => LoadMessageInternal(fileName, Encoding.UTF8)).AsTask().AsAsyncAction();
        }

        /// <summary>
        /// Save current email as .EML/MIME file asynchronously
        /// </summary>
        /// <param name="fileName">The file name to be saved</param>
        /// <param name="overwrite">Overwrite existing file</param>
        /// <returns></returns>
        public IAsyncAction SaveAsAsync(string fileName, bool overwrite)
        {
            // SaveAs runs on a thread-pool worker, so the overwrite rule is whatever SaveAs
            // applies.
            return Windows.System.Threading.ThreadPool.RunAsync((workItem) => SaveAs(fileName, overwrite)).AsTask().AsAsyncAction();
        }       
    }
}
