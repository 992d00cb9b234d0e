// Stand-in for the EvoPdf HTML-to-PDF library, which no registry here serves. It holds only the
// members Html2PdfConverter uses and hands rendering on to PuppeteerSharp and Debian's Chromium.
namespace EvoPdf
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using PuppeteerSharp;
    using PuppeteerSharp.Media;

    /// <summary>
    /// PdfDocumentOptions: only the orientation, the four margins and ShowHeader are read.
    /// LiveUrlsEnabled, InternalLinksEnabled, EmbedFonts and PdfCompressionLevel are stored but
    /// ignored, whereas EvoPdf applies them to its output.
    /// </summary>
    public enum PdfCompressionLevel { NoCompression }

    public enum PdfPageOrientation { Portrait, Landscape }

    public enum ViewerPageLayout { SinglePage }

    public class PdfDocumentOptions
    {
        public bool LiveUrlsEnabled { get; set; }
        public bool InternalLinksEnabled { get; set; }
        public float TopMargin { get; set; }
        public float RightMargin { get; set; }
        public float BottomMargin { get; set; }
        public float LeftMargin { get; set; }
        public bool EmbedFonts { get; set; }
        public bool ShowHeader { get; set; }
        public PdfCompressionLevel PdfCompressionLevel { get; set; }
        public PdfPageOrientation PdfPageOrientation { get; set; }
    }

    /// <summary>
    /// PageLayout is never read here, so the PDF carries no viewer layout setting, unlike EvoPdf,
    /// which writes it into the document.
    /// </summary>
    public class PdfViewerPreferences
    {
        public ViewerPageLayout PageLayout { get; set; }
    }

    public class HtmlToPdfConverter
    {
        public string LicenseKey { get; set; }
        public bool JavaScriptEnabled { get; set; } = true;
        public int ConversionDelay { get; set; }
        public PdfDocumentOptions PdfDocumentOptions { get; } = new PdfDocumentOptions();
        public PdfViewerPreferences PdfViewerPreferences { get; } = new PdfViewerPreferences();

        public void ConvertHtmlFileToFile(string htmlFilePath, string outputFilePath)
        {
            ConvertAsync(htmlFilePath, outputFilePath).GetAwaiter().GetResult();
        }

        // Margins are given in points; Chromium takes inches.
        private static string Inches(float points)
        {
            return FormattableString.Invariant($"{points / 72}in");
        }

        private async Task ConvertAsync(string htmlFilePath, string outputFilePath)
        {
            var launch = new LaunchOptions { Headless = true, ExecutablePath = "/usr/bin/chromium", Args = new[] { "--no-sandbox" } };
            await using var browser = await Puppeteer.LaunchAsync(launch);
            await using var page = await browser.NewPageAsync();
            await page.SetJavaScriptEnabledAsync(JavaScriptEnabled);
            await page.GoToAsync(new Uri(Path.GetFullPath(htmlFilePath)).AbsoluteUri);
            await Task.Delay(ConversionDelay * 1000);
            // No licence key is valid for the stand-in, so every document is a demo copy.
            await page.EvaluateExpressionAsync("document.body.insertAdjacentHTML('afterbegin', '<div>Unlicensed demo copy</div>')");
            var options = PdfDocumentOptions;
            await page.PdfAsync(outputFilePath, new PdfOptions
            {
                Format = PaperFormat.A4,
                Landscape = options.PdfPageOrientation == PdfPageOrientation.Landscape,
                DisplayHeaderFooter = options.ShowHeader,
                MarginOptions = new MarginOptions
                {
                    Top = Inches(options.TopMargin),
                    Right = Inches(options.RightMargin),
                    Bottom = Inches(options.BottomMargin),
                    Left = Inches(options.LeftMargin)
                }
            });
        }
    }
}
