/*
 * Shows a local PDF file in a PdfViewer control with its toolbars hidden. The file is opened each
 * time the page appears. Each time the page disappears, the document is unloaded and the viewer's
 * handler is disconnected.
 */
using System;
using System.IO;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.PdfViewer;

namespace AttendMobile
{
    public partial class ResourceViewPdfPage : ContentPage
    {
        string _filePath = "";

        public ResourceViewPdfPage(string filePath)
        {
            _filePath = filePath;
            InitializeComponent();

        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            PdfViewer.ShowToolbars = false;

            try
            {
                // FileMode.Open throws when the file is missing; that error, like a load failure,
                // is only logged.
                var fileStream = new FileStream(_filePath, System.IO.FileMode.Open);
                await PdfViewer.LoadDocumentAsync(fileStream);

            }
            catch (Exception ex)
            {
                AbConsole.Log("PDF", ex.Message);
            }

        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            PdfViewer?.UnloadDocument();
            PdfViewer?.Handler?.DisconnectHandler();

        }

    }
}
