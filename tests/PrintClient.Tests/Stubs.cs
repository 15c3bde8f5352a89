/*
 * What the tests share: the model and dialog as Main sets them up, the client's messages, and the
 * records of the stand-ins (the PDF reader's calls, the SMTP receiver's messages).
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrintClient.Tests
{
    static class Stubs
    {
        public static String readerLog = "/tmp/printclient-stubs/reader/calls.log";
        public static String mailDir = "/tmp/printclient-stubs/mail";

        public static PrintClientModel model(params String[] args)
        {
            return PrintClient.createModel(args);
        }

        public static String text(String key)
        {
            return PrintClientResourceManager.getResources().GetString(key);
        }

        /// <summary>
        /// The last error that the model reports while job runs.
        /// </summary>
        public static String lastError(PrintClientModel model, Action job)
        {
            String error = null;
            model.Error += delegate (String message) { error = message; };
            job();
            return error;
        }

        public static Control control(Form form, String name)
        {
            return form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Lets the dialog's threads and its message queue run until done says so, for at most 30 seconds.
        /// </summary>
        public static void waitFor(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            Assert.True(done(), "timed out");
        }

        public static String[] readerCalls()
        {
            return File.Exists(readerLog) ? File.ReadAllLines(readerLog) : new String[0];
        }

        public static String[] mails()
        {
            Directory.CreateDirectory(mailDir);
            return Directory.GetFiles(mailDir, "*.eml").OrderBy(f => f).ToArray();
        }
    }
}
