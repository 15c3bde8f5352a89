/*
 * Printouts sent to a printer or shown through the PDF reader stand-in.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PrintClient.Tests
{
    public class PrintAndPreviewTests
    {
        /// <summary>
        /// Makes a printout with news.xsl and returns the file name, relative to the model's
        /// directory.
        /// </summary>
        static String printout(PrintClientModel model)
        {
            model.setPrintstyle("news.xsl");
            return model.getPrintout()[0];
        }

        [Fact]
        public void printSendsEachCopyToThePrinter()
        {
            PrintClientModel model = Stubs.model("NEWS", "SHOW.RUNDOWN");
            model.setPrinter("Drucker_2");
            String file = printout(model);
            // Only the calls made after this count belong to this test.
            int before = Stubs.readerCalls().Length;

            // With two copies, the reader is expected to start once and then get one print call
            // per copy.
            model.printPDF(file, 2);

            // Each logged call is tab-separated: the action first, then the file at 1, the printer
            // at 2, and at 3 a path whose content is read.
            String[][] calls = Stubs.readerCalls().Skip(before).Select(c => c.Split('\t')).ToArray();
            Assert.Equal(new[] { "start", "print", "print" }, calls.Select(c => c[0]));
            Assert.All(calls.Skip(1), c => Assert.Equal("Drucker_2", c[2]));
            Assert.All(calls.Skip(1), c => Assert.StartsWith("%PDF", File.ReadAllText(c[3])));
            // After printing, the PDF is gone from the temp folder.
            Assert.False(File.Exists(Path.Combine(model.getDirectory(), file)));
        }

        [Fact]
        public void previewShowsThePrintoutOnce()
        {
            PrintClientModel model = Stubs.model("NEWS", "SHOW.RUNDOWN");
            String file = printout(model);
            int before = Stubs.readerCalls().Length;

            model.printPDF(file);

            // Without a copy count, the file is shown once instead of printed.
            String[] call = Stubs.readerCalls().Skip(before).Single().Split('\t');
            Assert.Equal("show", call[0]);
            Assert.EndsWith("/" + file, call[1]);
            Assert.StartsWith("%PDF", File.ReadAllText(call[3]));
        }
    }
}
