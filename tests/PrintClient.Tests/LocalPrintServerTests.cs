/*
 * A system that is a local directory: styles from the local stylesheet folder, printouts from the
 * Java print server stand-in, and its failures with the reason from the log.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PrintClient.Tests
{
    /// <summary>
    /// A system name that is an existing local folder selects the local print server instead of a
    /// remote one.
    /// </summary>
    public class LocalPrintServerTests
    {
        static String system = Path.GetTempPath();

        [Fact]
        public void stylesComeFromTheLocalList()
        {
            // The local list differs from the remote one for the same queue.
            Assert.Equal(new[] { "news.xsl", "rundown.xsl" }, Stubs.model(system, "SHOW.RUNDOWN").getStylesheets(system).Select(s => s.ShortName));
        }

        [Fact]
        public void printoutComesFromTheLocalServer()
        {
            PrintClientModel model = Stubs.model(system, "SHOW.RUNDOWN");
            model.setPrintstyle("news.xsl");
            model.setStories(new[] { new Story("12", "Wetter"), new Story("34", "Sport") }.ToList());

            String[] files = model.getPrintout();

            // Without setFiletype, one file comes back. Compare the two files returned for
            // PDF_AND_XML_REQUEST.
            Assert.Single(files);
            String pdf = File.ReadAllText(Path.Combine(model.getDirectory(), files[0]));
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("Style: news.xsl", pdf);
            Assert.Contains("Codepage: Cp1252", pdf);
            Assert.Contains("Story: 12", pdf);
            Assert.Contains("Story: 34", pdf);
        }

        [Fact]
        public void failuresShowTheLoggedReason()
        {
            PrintClientModel model = Stubs.model(system, "SHOW.RUNDOWN");
            // The proxy reads the reason from the log's earlier entries: let it hold one run first.
            model.setPrintstyle("news.xsl");
            // The result is ignored; only the log entries of this run matter.
            model.getPrintout();

            model.setPrintstyle("fehlt.xsl");
            // lastError returns the last Error message raised during the job, and getPrintout
            // returns null when it fails.
            String error = Stubs.lastError(model, () => Assert.Null(model.getPrintout()));
            // The message is ERROR, a space, ERROR_LOCAL_PRINT, a newline, then the logged reason.
            // The reason ends in the stylesheet's path, so only its start and end are checked.
            Assert.StartsWith(Stubs.text("ERROR") + " " + Stubs.text("ERROR_LOCAL_PRINT") + "\nStylesheet not found: ", error);
            Assert.EndsWith("/fehlt.xsl", error);

            // fop.jar sits in lib next to the test assembly. Moving it away makes the next run
            // fail with a missing file.
            String jar = Path.Combine(Path.GetDirectoryName(new Uri(typeof(PrintClient).Assembly.CodeBase).LocalPath), "lib", "fop.jar");
            File.Move(jar, jar + ".away");
            try
            {
                model.setPrintstyle("news.xsl");
                Assert.Equal(Stubs.text("ERROR") + " " + Stubs.text("ERROR_LOCAL_PRINT") + "\nMissing file: fop.jar", Stubs.lastError(model, () => Assert.Null(model.getPrintout())));
            }
            finally
            {
                // Restoring the jar in finally keeps it in place for later tests, which run one
                // after another.
                File.Move(jar + ".away", jar);
            }
        }
    }
}
