// Stands in for the vendor's PDF viewer control: loads a document stream, checks it is a PDF
// and counts its pages; it draws nothing.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Syncfusion.Maui.PdfViewer
{
    public partial class SfPdfViewer : Microsoft.Maui.Controls.View
    {
        Stream documentSource;

        public bool ShowToolbars { get; set; } = true;
        public bool DocumentLoaded { get; private set; }
        public int PageCount { get; private set; }

        /// <summary>Reads the whole stream; throws when it is not a PDF.</summary>
        public async Task LoadDocumentAsync(Stream stream)
        {
            ArgumentNullException.ThrowIfNull(stream);
            UnloadDocument();
            // Kept even when the load fails, so UnloadDocument still closes it.
            documentSource = stream;
            var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer);
            var text = Encoding.Latin1.GetString(buffer.GetBuffer(), 0, (int)buffer.Length);
            if (!text.StartsWith("%PDF-", StringComparison.Ordinal))
                throw new InvalidDataException("The document is not a PDF");
            PageCount = PageObject().Count(text);
            DocumentLoaded = true;
        }

        public void UnloadDocument()
        {
            documentSource?.Dispose();
            documentSource = null;
            PageCount = 0;
            DocumentLoaded = false;
        }

        // A page object's "/Type /Page", not the "/Type /Pages" of the page tree.
        [GeneratedRegex(@"/Type\s*/Page(?![A-Za-z])")]
        private static partial Regex PageObject();
    }

    /// <summary>
    /// XAML names the viewer's own assembly (assembly=Syncfusion.Maui.PdfViewer); a load of that
    /// name is answered with this library, so XAML inflated at run time finds the viewer here.
    /// </summary>
    static class ViewerAssemblyAlias
    {
#pragma warning disable CA2255 // a library that stands in for another must hook in as it loads
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Register() =>
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                new AssemblyName(args.Name).Name == "Syncfusion.Maui.PdfViewer" ? typeof(SfPdfViewer).Assembly : null;
    }
}
