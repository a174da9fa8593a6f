// Stand-in for Telerik UI for WPF, which no registry serves (see README): RadPdfViewer keeps its
// document source; no PDF renderer is rebuilt.
using System.IO;
using System.Windows.Controls;
using Telerik.Windows.Documents.Fixed;

namespace Telerik.Windows.Controls
{
    public class RadPdfViewer : Control
    {
        /// <summary>
        /// The document shown.
        /// </summary>
        public PdfDocumentSource DocumentSource { get; set; }
    }
}

namespace Telerik.Windows.Documents.Fixed
{
    /// <summary>
    /// A PDF document on a stream.
    /// </summary>
    public class PdfDocumentSource
    {
        public PdfDocumentSource(Stream theStream)
        {
            Stream = theStream;
        }

        internal Stream Stream { get; private set; }
    }
}
