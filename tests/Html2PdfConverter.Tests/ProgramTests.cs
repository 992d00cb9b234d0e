namespace Html2PdfConverter.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using UglyToad.PdfPig;
    using Xunit;

    // One class, so the encodedParam.txt cases never run at once.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The test output folder holds Html2PdfConverter.dll and is the program's working
        /// directory, so encodedParam.txt is written here too.
        /// </summary>
        private static readonly string Dir = AppContext.BaseDirectory;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh folder, and
        /// Dispose removes it recursively.
        /// </summary>
        private readonly string temp = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(temp, true);

        private static string Encode(string text)
        {
            // .NET Core ships only the Unicode and ASCII encodings, so the provider must be
            // registered before GetEncoding(28599), or that call fails.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Convert.ToBase64String(Encoding.GetEncoding(28599).GetBytes(text));
        }

        private string Html(string name)
        {
            string path = Path.Combine(temp, name);
            File.WriteAllText(path, "<html><body><p>Satış Raporu Şubat</p></body></html>");
            return path;
        }

        // Runs the built program as a user does, with the Outlook stand-in first on PATH.
        private static string Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = Dir, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(Dir, "Html2PdfConverter.dll"));
            foreach (string arg in args) start.ArgumentList.Add(arg);
            // Climbs five levels from the build output to the repository's stubs folder. The ':'
            // separator assumes a Unix PATH.
            start.Environment["PATH"] = Path.GetFullPath(Path.Combine(Dir, "../../../../../stubs")) + ":" + start.Environment["PATH"];
            using var process = Process.Start(start);
            // Standard output is read to the end before WaitForExit, so a full pipe buffer cannot
            // block the child.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        [Theory]
        [InlineData("1", true, "rapor.html")]
        [InlineData("0", false, "RAPOR.HTML")]
        public void ArgumentConvertsHtmlToPdfBesideIt(string flag, bool landscape, string name)
        {
            string html = Html(name);
            // Fields: orientation flag, recipient "null" and export type 1, which together yield
            // no Outlook lines.
            string output = Run(Encode(html + "|" + flag + "|null|1"));
            // The PDF is expected beside the HTML. "RAPOR.HTML" becomes "RAPOR.pdf", so an
            // upper-case extension must still be replaced.
            using var pdf = PdfDocument.Open(Path.ChangeExtension(html, ".pdf"));
            var page = pdf.GetPage(1);
            Assert.Contains("Satış Raporu Şubat", page.Text);
            Assert.Equal(landscape, page.Width > page.Height);
            Assert.DoesNotContain("Outlook:", output);
        }

        [Fact]
        public void ParameterFileIsUsedOnceWithoutArgument()
        {
            string html = Html("rapor.htm");
            string file = Path.Combine(Dir, "encodedParam.txt");
            // The trailing CRLF checks that the program trims the line before decoding it.
            File.WriteAllText(file, Encode(html + "|0|null|1") + "\r\n");
            Run();
            Assert.True(File.Exists(Path.ChangeExtension(html, ".pdf")));
            // The parameter file must be deleted after use, so a later run without arguments does
            // nothing.
            Assert.False(File.Exists(file));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("|1|null")]
        public void NoFileOrTooFewFieldsDoesNothing(string fields)
        {
            string html = Html("rapor.html");
            // null means no argument and no encodedParam.txt. "|1|null" gives only three fields.
            // Either way there must be no output and no PDF.
            string output = fields == null ? Run() : Run(Encode(html + fields));
            Assert.Equal("", output);
            Assert.False(File.Exists(Path.ChangeExtension(html, ".pdf")));
        }

        [Fact]
        public void MailDraftHasRecipientSubjectAndPdf()
        {
            string html = Html("rapor.html");
            string output = Run(Encode(html + "|1|ali@example.com|2"));
            string expected = "Outlook: /c\nOutlook: ipm.note\nOutlook: /m\nOutlook: ali@example.com?subject=Sipariş Gönderim Detayı\n"
                + "Outlook: /a\nOutlook: " + Path.ChangeExtension(html, ".pdf") + "\n";
            Assert.EndsWith(expected, output);
        }

        [Theory]
        [InlineData("|2|Özel \"Rapor\"\\", "Özel Rapor\\")]
        [InlineData("|4", "Bağlantı Gönderim Detayı")]
        [InlineData("|3", "Rapor")]
        public void SubjectComesFromFifthFieldElseExportType(string fields, string subject)
        {
            string output = Run(Encode(Html("rapor.html") + "|1|ali@example.com" + fields));
            Assert.Contains("Outlook: ali@example.com?subject=" + subject + "\n", output);
        }
    }
}
