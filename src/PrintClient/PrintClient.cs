/*
 * The program's start, PrintClient.exe <system> <queue>: reads the configuration from the
 * registry, makes the temp folder for printouts, sets system and queue from the first two
 * arguments and shows the print dialog. Its resources (PrintClient.resx) hold the client's
 * messages, read through PrintClientResourceManager.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PrintClient
{
    public class PrintClient
    {
        [STAThread]
        public static void Main(String[] args)
        {
            Application.EnableVisualStyles();
            new PrintClientGUI(createModel(args)).ShowDialog();
        }

        /// <summary>
        /// Hands the registry's configuration and a temp folder to the factory and to a new model,
        /// and sets the model's system and queue from the arguments.
        /// </summary>
        public static PrintClientModel createModel(String[] args)
        {
            // Each value under the systems key is an iNews system: server, user, password, repeated.
            Hashtable systems = new Hashtable();
            RegistryKey key = Registry.LocalMachine.OpenSubKey(Constants.REG_KEY_PRINTCLIENT_SYSTEMS);
            if (key != null)
            {
                foreach (String name in key.GetValueNames())
                    systems[name] = key.GetValue(name);
                key.Close();
            }
            PrintServerFactory.setINewsSystems(systems);

            key = Registry.LocalMachine.OpenSubKey(Constants.REG_KEY_PRINTCLIENT);
            if (key != null)
            {
                PrintServerFactory.setLocalStylesheetDir((String)key.GetValue(Constants.REG_VALUE_LOCAL_PS_DIR));
                Object retryTime = key.GetValue(Constants.REG_VALUE_DOWNLOAD_RETRY_TIME);
                if (retryTime != null)
                    PrintServerFactory.setDownloadRetryTime(Convert.ToInt32(retryTime));
                key.Close();
            }

            PrintClientModel model = new PrintClientModel();
            key = Registry.ClassesRoot.OpenSubKey(Constants.REG_KEY_ACROBAT_READER);
            if (key != null)
            {
                model.setPDFReader((String)key.GetValue(""));
                key.Close();
            }

            String tempDir = Path.Combine(Path.GetTempPath(), "PrintClient");
            Directory.CreateDirectory(tempDir);
            PrintServerFactory.setTempDir(tempDir);
            model.setDirectory(tempDir);

            if (args.Length > 0)
                model.setSystem(args[0]);
            if (args.Length > 1)
                model.setQueue(args[1]);
            return model;
        }
    }
}
