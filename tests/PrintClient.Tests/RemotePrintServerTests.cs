/*
 * Styles and printouts from the remote print server stand-in (FTP), and the errors on the way.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PrintClient.Tests
{
    public class RemotePrintServerTests
    {
        static String[] names(Stylesheet[] styles)
        {
            return styles.Select(s => s.ShortName).ToArray();
        }

        [Fact]
        public void stylesFollowTheQueueRules()
        {
            // The style lists depend on the queue. A system with no styles gives an empty list,
            // not an error.
            Assert.Equal(new[] { "news.xsl", "rundown.xsl" }, names(Stubs.model("NEWS", "SHOW.RUNDOWN").getStylesheets("NEWS")));
            Assert.Equal(new[] { "news.xsl", "script.xsl" }, names(Stubs.model("NEWS", "WIRES.ALL").getStylesheets("NEWS")));
            Assert.Empty(Stubs.model("NEWS", "SHOW.RUNDOWN").getStylesheets("SPORT"));
        }

        [Fact]
        public void printoutArrivesWithItsXml()
        {
            PrintClientModel model = Stubs.model("NEWS", "SHOW.RUNDOWN");
            model.setPrintstyle("rundown.xsl");
            model.setFiletype(Constants.PDF_AND_XML_REQUEST);

            String[] files = model.getPrintout();

            // The XML is named after the PDF plus ".xml" and comes second.
            Assert.Equal(new[] { files[0], files[0] + ".xml" }, files);
            String pdf = File.ReadAllText(Path.Combine(model.getDirectory(), files[0]));
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("Queue: SHOW.RUNDOWN", pdf);
            Assert.Contains("Style: rundown.xsl", pdf);
            // The XML file carries the system name.
            Assert.Contains("<system>NEWS</system>", File.ReadAllText(Path.Combine(model.getDirectory(), files[1])));
        }

        [Fact]
        public void errorsSayWhatWentWrong()
        {
            // Each system name makes the server side fail in its own way. OFFAIR gives status -1
            // and the PRINTSERVER_OFFLINE text plus the name.
            PrintClientModel model = Stubs.model("OFFAIR", "SHOW.RUNDOWN");
            Assert.Equal(Stubs.text("PRINTSERVER_OFFLINE") + "OFFAIR", Stubs.lastError(model, () => Assert.Equal(-1, model.getSystemStatus())));

            model = Stubs.model("BADPASS", "SHOW.RUNDOWN");
            // BADPASS fails at login, which is reported as COULD_NOT_CONNECT.
            Assert.Equal(Stubs.text("COULD_NOT_CONNECT") + "BADPASS", Stubs.lastError(model, () => model.getSystemStatus()));

            model = Stubs.model("WIRE", "SHOW.RUNDOWN");
            // WIRE is not among the configured systems.
            Assert.Equal(Stubs.text("SYSTEM_NOT_CONFIGURED") + "WIRE", Stubs.lastError(model, () => model.getSystemStatus()));

            model = Stubs.model("ARCHIV", "SHOW.RUNDOWN");
            model.setPrintstyle("archiv.xsl");
            // ARCHIV answers but reports OFFLINE, so a printout then fails with SYSTEM_OFFLINE.
            Assert.Equal(Constants.OFFLINE, model.getSystemStatus());
            Assert.Equal(Stubs.text("ERROR") + " " + Stubs.text("SYSTEM_OFFLINE") + "ARCHIV", Stubs.lastError(model, () => Assert.Null(model.getPrintout())));

            model = Stubs.model("NEWS", "SHOW.RUNDOWN");
            model.setPrintstyle("missing.xsl");
            // The server's refusal text comes through after "ERROR ".
            Assert.Equal(Stubs.text("ERROR") + " The style missing.xsl is not offered for the system NEWS.", Stubs.lastError(model, () => Assert.Null(model.getPrintout())));
        }
    }
}
