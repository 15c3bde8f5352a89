/*
 * Mails printouts through the SMTP server configured in the registry. It holds the recipients and
 * the sender, starts them from the user settings and stores them back there when they change; a
 * sender fixed in the SMTP configuration makes From fixed. Emailadress is raised on each change.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace PrintClient
{
    /// <summary>
    /// Holds the recipients and the sender for mailing printouts. The SMTP settings are read from
    /// the registry only once, in the constructor, so a change there takes effect only for a new
    /// instance.
    /// </summary>
    public class EmailClient
    {
        /// <summary>
        /// The recipient text as the user typed it, which may hold several addresses joined by ';'
        /// or ','. It is split only when it is validated or sent.
        /// </summary>
        private String emailAdress;
        private String from;
        /// <summary>
        /// Filled in the constructor and returned by reference from getSMTPConfiguration, so every
        /// caller shares this one object.
        /// </summary>
        private SMTPConfiguration smtpConfiguration = new SMTPConfiguration();

        public event EventHandler Emailadress;

        public EmailClient()
        {
            // When the key is missing, host, user, password and from keep their defaults, and SSL
            // is not set here.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(Constants.REG_KEY_PRINTCLIENT_SMTPCONF);
            if (key != null)
            {
                smtpConfiguration.host = (String)key.GetValue(Constants.REG_VALUE_SMTP_HOST);
                smtpConfiguration.user = (String)key.GetValue(Constants.REG_VALUE_SMTP_USER);
                smtpConfiguration.password = (String)key.GetValue(Constants.REG_VALUE_SMTP_PASSWORD);
                // GetValue returns false when the value is absent. A DWORD converts to true when
                // it is nonzero, and a string such as "True" is parsed.
                smtpConfiguration.useSSL = Convert.ToBoolean(key.GetValue(Constants.REG_VALUE_SMTP_SSL, false));
                smtpConfiguration.from = (String)key.GetValue(Constants.REG_VALUE_SMTP_FROM);
                key.Close();
            }
            // A configured sender locks From: isFromEditable becomes false and the saved user
            // setting is ignored. An empty or missing sender lets the user choose one.
            smtpConfiguration.isFromEditable = String.IsNullOrEmpty(smtpConfiguration.from);
            // Both values start from the user settings. The setters update those settings in
            // memory, and nothing here calls Save.
            emailAdress = Properties.Settings.Default.mailto;
            from = smtpConfiguration.isFromEditable ? Properties.Settings.Default.mailfrom : smtpConfiguration.from;
        }

        public SMTPConfiguration getSMTPConfiguration()
        {
            return smtpConfiguration;
        }

        public String getEmailAdress()
        {
            return emailAdress;
        }

        public void setEmailAdress(String emailAdress)
        {
            // String != compares values, so setting the same text again neither touches the
            // setting nor raises the event.
            if (emailAdress != this.emailAdress)
            {
                this.emailAdress = emailAdress;
                Properties.Settings.Default.mailto = emailAdress;
                // An event with no subscribers is null, so it is checked before Invoke.
                if (Emailadress != null)
                    Emailadress.Invoke(emailAdress);
            }
        }

        public String getFrom()
        {
            return from;
        }

        public void setFrom(String from)
        {
            // Works like setEmailAdress but raises the same Emailadress event, passing the new
            // sender. Subscribers therefore hear about both kinds of change through one event.
            if (from != this.from)
            {
                this.from = from;
                Properties.Settings.Default.mailfrom = from;
                if (Emailadress != null)
                    Emailadress.Invoke(from);
            }
        }

        /// <summary>
        /// True for one or more valid addresses, separated by ';' or ','.
        /// </summary>
        public static bool IsValidEmails(String emails)
        {
            String[] addresses = split(emails);
            // A null text, or one made only of separators such as ";,", gives no entries. It
            // returns false here instead of passing vacuously.
            if (addresses.Length == 0)
                return false;
            foreach (String address in addresses)
            {
                if (!IsValidEmail(address))
                    return false;
            }
            return true;
        }

        public static bool IsValidEmail(String email)
        {
            return email != null && Regex.IsMatch(email.Trim(), "^[^@\\s;,]+@[^@\\s;,.]+(\\.[^@\\s;,.]+)+$");
        }

        /// <summary>
        /// Sends one message from From to every recipient, with each path attached; failures throw.
        /// </summary>
        public void sendMail(String subject, String text, String[] paths)
        {
            // Disposing the message also disposes its attachments, which releases the attached
            // files.
            using (MailMessage message = new MailMessage())
            {
                // Trim throws on a null sender, and MailAddress throws on a malformed one, so the
                // mail fails before anything is sent.
                message.From = new MailAddress(getFrom().Trim());
                // Uses the same split as IsValidEmails, trimming each entry before To.Add parses
                // it.
                foreach (String address in split(getEmailAdress()))
                    message.To.Add(address.Trim());
                message.Subject = subject;
                message.Body = text;
                foreach (String path in paths)
                {
                    Attachment attachment = new Attachment(path);
                    // The name is the text after the last '\' or '/', so "C:\tmp\x.pdf" gives
                    // "x.pdf". Without a separator, LastIndexOfAny returns -1, the start index
                    // becomes 0 and the whole path is kept.
                    attachment.Name = path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                    message.Attachments.Add(attachment);
                }
                SmtpClient client = new SmtpClient(smtpConfiguration.host);
                client.EnableSsl = smtpConfiguration.useSSL;
                // Credentials are set only when a user is configured; otherwise the client sends
                // without setting any.
                if (!String.IsNullOrEmpty(smtpConfiguration.user))
                    client.Credentials = new NetworkCredential(smtpConfiguration.user, smtpConfiguration.password);
                // Send blocks until done and throws on failure. Nothing here catches the
                // exception.
                client.Send(message);
            }
        }

        /// <summary>
        /// A null text gives an empty array, so callers see zero addresses instead of an exception.
        /// </summary>
        private static String[] split(String emails)
        {
            if (emails == null)
                return new String[0];
            return emails.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
