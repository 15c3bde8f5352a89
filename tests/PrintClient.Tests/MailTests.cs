/*
 * Mailing a printout through the dialog and the SMTP receiver stand-in, and the rules for the
 * addresses and the mail options.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace PrintClient.Tests
{
    public class MailTests
    {
        [Fact]
        public void mailSendsThePrintoutToEveryRecipient()
        {
            // Show is needed because PerformClick does nothing on a button that is not visible.
            using (PrintClientGUI gui = new PrintClientGUI(Stubs.model("NEWS", "SHOW.RUNDOWN")))
            {
                gui.Show();
                Stubs.control(gui, "textBox_from").Text = "desk@example.org";
                // Two recipients joined by "; ", which IsValidEmails accepts.
                Stubs.control(gui, "textBox_mail").Text = "chef@example.org; archiv@example.org";
                ((CheckBox)Stubs.control(gui, "checkBox_attachXML")).Checked = true;
                // Counting first lets the new message be told apart from earlier files in the
                // folder.
                int before = Stubs.mails().Length;

                ((Button)Stubs.control(gui, "button_mail")).PerformClick();

                // The mail goes out in the background, so the test waits until a new .eml file
                // appears.
                Stubs.waitFor(() => Stubs.mails().Length > before);
                String mail = File.ReadAllText(Stubs.mails().Last());
                Assert.Contains("X-Envelope-From: desk@example.org", mail);
                // The receiver records the recipients joined by ", ".
                Assert.Contains("X-Envelope-To: chef@example.org, archiv@example.org", mail);
                // The subject is "[system] queue".
                Assert.Contains("Subject: [NEWS] SHOW.RUNDOWN", mail);
                // One attachment must end in .pdf and one in .pdf.xml; the quotes around the name
                // are optional.
                Assert.Matches("name=\"?[^\"\\s]+\\.pdf\"?\\s", mail);
                Assert.Matches("name=\"?[^\"\\s]+\\.pdf\\.xml\"?\\s", mail);
            }
        }

        [Fact]
        public void addressRules()
        {
            Assert.True(EmailClient.IsValidEmails("chef@example.org"));
            Assert.True(EmailClient.IsValidEmails("chef@example.org; archiv@example.org,desk@example.org"));
            // One bad entry fails the whole list.
            Assert.False(EmailClient.IsValidEmails("chef@example.org; archiv"));
            Assert.False(EmailClient.IsValidEmails(""));
            Assert.False(EmailClient.IsValidEmails(null));
            // The domain needs at least one dot.
            Assert.False(EmailClient.IsValidEmail("chef@example"));
        }

        [Fact]
        public void mailOptionsFollowAddressesAndSMTPConfiguration()
        {
            using (PrintClientGUI gui = new PrintClientGUI(Stubs.model("NEWS", "SHOW.RUNDOWN")))
            {
                Stubs.control(gui, "textBox_from").Text = "desk@example.org";
                Stubs.control(gui, "textBox_mail").Text = "chef@example.org; archiv";
                // The mail button follows the validity of every recipient.
                Assert.False(Stubs.control(gui, "button_mail").Enabled);
                Stubs.control(gui, "textBox_mail").Text = "chef@example.org";
                Assert.True(Stubs.control(gui, "button_mail").Enabled);
            }

            // Opened for writing; each change is undone in finally.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(Constants.REG_KEY_PRINTCLIENT_SMTPCONF, true);
            try
            {
                // A sender fixed in the SMTP configuration fills From and disables the field.
                key.SetValue(Constants.REG_VALUE_SMTP_FROM, "print@example.org");
                using (PrintClientGUI gui = new PrintClientGUI(Stubs.model("NEWS", "SHOW.RUNDOWN")))
                {
                    Assert.Equal("print@example.org", Stubs.control(gui, "textBox_from").Text);
                    Assert.False(Stubs.control(gui, "textBox_from").Enabled);
                }

                key.DeleteValue(Constants.REG_VALUE_SMTP_FROM);
                // The host is saved so it can be restored after the test removes it.
                String host = (String)key.GetValue(Constants.REG_VALUE_SMTP_HOST);
                key.DeleteValue(Constants.REG_VALUE_SMTP_HOST);
                try
                {
                    using (PrintClientGUI gui = new PrintClientGUI(Stubs.model("NEWS", "SHOW.RUNDOWN")))
                    {
                        // Without an SMTP host, the mail options group collapses to zero height.
                        Assert.Equal(0, Stubs.control(gui, "groupBox_emailoptions").Height);
                    }
                }
                finally
                {
                    key.SetValue(Constants.REG_VALUE_SMTP_HOST, host);
                }
            }
            finally
            {
                key.Close();
            }
        }
    }
}
