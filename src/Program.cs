/*
 * Converts one HTML file to a PDF beside it and, when a recipient is given, opens a new mail
 * message with that PDF attached. Main takes a single Base64 argument, or reads it once from
 * encodedParam.txt in the app directory and then deletes that file. It decodes the argument with a
 * code page and splits it on '|' into path, orientation flag, recipient, export type and an
 * optional subject. QuoteArgument builds the quoted command-line pieces passed to the mail
 * program.
 */
namespace Html2PdfConverter
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using EvoPdf;

    class Program
    {
        /// <summary>
        /// Quotes a value for Windows command-line parsing. Backslashes are counted rather than
        /// copied. Before a quote they are written doubled plus one, so the quote stays literal;
        /// before any other character they are written as they were. For example, a\"b becomes
        /// "a\\\"b".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    // The run of backslashes is held back until the next character decides how
                    // many to write.
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                    sb.Append('"');
                }
                else
                {
                    sb.Append('\\', backslashes);
                    sb.Append(c);
                }
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the last one cannot escape the closing quote,
            // e.g. C:\dir\ becomes "C:\dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
        
        static void Main(string[] args)
        {
            var appDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var filePath = appDirectory + "/encodedParam.txt";
            string encodedParam;
           
            // The file is read only when no argument is given. Deleting it afterwards makes a
            // later argument-less run return instead of reusing it.
            if((args == null || args.Length == 0) && File.Exists(filePath)){
                
                string fileContents = File.ReadAllText(filePath);
                // Removes CRLF pairs so text split over lines is rejoined before Base64 decoding.
                fileContents = fileContents.Replace("\r\n", "").Trim();
                args = new string[] { fileContents };

                File.Delete(filePath);
             
            }
            else if(args == null || args.Length != 1){
                return;
            }

            encodedParam = args[0];
            
        


            // Input that is not valid Base64 throws FormatException here, which ends the run.
            byte[] decodedBytes = Convert.FromBase64String(encodedParam);
            // The provider must be registered before GetEncoding, because on .NET Core most
            // code-page encodings are only available after registration.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            String decodedParam = Encoding.GetEncoding(28599).GetString(decodedBytes);

            string[] paramArr = decodedParam.Split('|');
          
            // With fewer than four fields the program returns without output. A fifth field is
            // used only as the subject.
            if (paramArr == null || paramArr.Length < 4){
                return;
            }

            Console.WriteLine("PDF DOSYASI HAZIRLANIYOR...");

            string htmlFilePath = paramArr[0];
            // The extension is replaced whatever its case, so the PDF never overwrites the source.
            string pdfFilePath = Path.ChangeExtension(htmlFilePath, ".pdf");
            bool isDocLandscape = true;
            string email = paramArr[2];
            string emailSubject = "Rapor";
            string exportType = paramArr[3];

            // The literal text "null" means no mail. Otherwise the subject is the fifth field if
            // present, else a fixed text for export type "2" or "4", else "Rapor".
            if(email != "null"){
                if (paramArr.Length == 5){
                    emailSubject = paramArr[4];
                }else{
                    if(exportType == "2") emailSubject = "Sipariş Gönderim Detayı";
                    else if(exportType == "4") emailSubject = "Bağlantı Gönderim Detayı";
                }
            }
            
            // Only "1" gives landscape; any other value, including empty, gives portrait.
            if (paramArr[1] != "1") isDocLandscape = false;

            HtmlToPdfConverter htmlToPdfConverter = new HtmlToPdfConverter();

            htmlToPdfConverter.LicenseKey = "YOUR_EVOPDF_LICENSE_KEY";
            // add optional parameters here
            htmlToPdfConverter.JavaScriptEnabled = false;
            htmlToPdfConverter.ConversionDelay = 0;
            htmlToPdfConverter.PdfDocumentOptions.LiveUrlsEnabled = false;
            htmlToPdfConverter.PdfDocumentOptions.InternalLinksEnabled = false;
            htmlToPdfConverter.PdfDocumentOptions.BottomMargin = 10;
            htmlToPdfConverter.PdfDocumentOptions.RightMargin = 10;
            htmlToPdfConverter.PdfDocumentOptions.LeftMargin = 10;
            htmlToPdfConverter.PdfDocumentOptions.TopMargin = 10;
            htmlToPdfConverter.PdfDocumentOptions.EmbedFonts = false;
            htmlToPdfConverter.PdfDocumentOptions.ShowHeader = false;
            htmlToPdfConverter.PdfDocumentOptions.PdfCompressionLevel = PdfCompressionLevel.NoCompression;

            if (isDocLandscape){
                htmlToPdfConverter.PdfDocumentOptions.PdfPageOrientation = PdfPageOrientation.Landscape;
            }else{
                htmlToPdfConverter.PdfDocumentOptions.PdfPageOrientation = PdfPageOrientation.Portrait;
            }
           
            htmlToPdfConverter.PdfViewerPreferences.PageLayout = ViewerPageLayout.SinglePage;

            // The PDF is written before any mail is prepared, so the attachment path exists when
            // the mail program starts.
            htmlToPdfConverter.ConvertHtmlFileToFile(htmlFilePath, pdfFilePath);

            if(email != "null"){

                // Quotes are removed first, so no value can end its quoted argument early.
                string safeEmail = email.Replace("\"", "");
                string safeSubject = emailSubject.Replace("\"", "");
                string safePdfPath = pdfFilePath.Replace("\"", "");
                // Recipient and subject are joined with ?subject= into one /m argument, and /a
                // names the PDF to attach.
                string mailParams = "/c ipm.note /m " + QuoteArgument(safeEmail + "?subject=" + safeSubject) + " /a " + QuoteArgument(safePdfPath);

                try
                {
                    // A failure to start the program is swallowed, so the PDF stays in place and
                    // the run ends normally.
                    System.Diagnostics.Process.Start(@"Outlook.exe", mailParams);
                }
                catch
                {
                }
            }
            

        }
    }
}
