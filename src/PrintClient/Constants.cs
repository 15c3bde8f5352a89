/*
 * Shared definitions: an EventArgs that carries one line of text, its handler delegate, and
 * Constants. The public static fields of Constants give the file-type and status codes and the
 * file, directory and registry names used across the client. They are static but not readonly, so
 * any code can reassign them for the whole process.
 */
using System;

namespace PrintClient
{
    /// <summary>
    /// Named like System.Diagnostics.DataReceivedEventArgs, so code that imports both namespaces
    /// must qualify the name, as LocalPrintServerProgram does.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        public string Text;
        public DataReceivedEventArgs(string text)
        {
            Text = text;
        }
    }

    public delegate void DataReceivedHandler(object sender, DataReceivedEventArgs e);

    public class Constants
    {
        /// <summary>
        /// printRequest passes these integer codes to the Java process as -type, and returns a
        /// .pdf.xml file whenever one exists, whatever the type.
        /// </summary>
        public static int PDF_FILE = 0; 
        public static int PDF_AND_FO_REQUEST = 1; 
        public static string PDF_AND_FO_REQUEST_STRING = "PDF_AND_FO_REQUEST"; 
        public static int PDF_AND_XML_REQUEST = 2; 
        public static string PDF_AND_XML_REQUEST_STRING = "PDF_AND_XML_REQUEST"; 

        /// <summary>
        /// Returned by the local proxy: getStatus always gives ONLINE, while getINewsStatus depends
        /// on whether a directory exists.
        /// </summary>
        public static int ONLINE = 2;
        public static int OFFLINE = 3;
        
        public static String PRINT_SERVER_DIR = "";
        public static String STATUS_DIR = "status";
        public static String INPUT_DIR = "incoming";
        public static String OUTPUT_DIR = "output";
        public static String LOCK_FILE = ".lck";
        /// <summary>
        /// Looked up inside the local stylesheet directory by LocalPrintServerProxy.getPrintStyles.
        /// </summary>
        public static String SYSTEM_FILE_NAME = "iNewsSystems.txt";
        public static String STATUS_FILE_NAME = "status.txt";
        public static String REG_KEY_PRINTCLIENT_SYSTEMS = "Software\\Selvilia\\Printclient\\Systems";
        public static String REG_KEY_PRINTCLIENT = "Software\\Selvilia\\Printclient";
        public static String REG_VALUE_LOCAL_PS_CODEPAGE = "LocalPrintCodePage";
        public static String REG_VALUE_LOCAL_PS_DIR = "LocalPrintStyleDir";
        public static String REG_VALUE_DOWNLOAD_RETRY_TIME = "DownloadRetryTimeToWait";
        public static String REG_KEY_ACROBAT_READER = "Software\\Adobe\\Acrobat\\Exe";
        public static String REG_KEY_PRINTCLIENT_SMTPCONF = "Software\\Selvilia\\Printclient\\SMTPConfiguration";
        public static String REG_VALUE_SMTP_HOST = "host";
        public static String REG_VALUE_SMTP_USER = "user";
        public static String REG_VALUE_SMTP_PASSWORD = "password";
        public static String REG_VALUE_SMTP_SSL = "ssl";
        public static String REG_VALUE_SMTP_FROM = "from";
    }
}
