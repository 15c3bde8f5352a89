/*
 * Prepares and runs the Java print server as a child process. The constructor does every check
 * once and fails fast. It finds the install directory from the running assembly and asks JRE for
 * the Java home and a version of at least 1.5. It then requires java.exe, rmiregistry.exe,
 * printserver.jar, every listed library and the code page registry value. run starts java with the
 * class path and code page the constructor stored. It forwards every line the process writes on
 * standard output or error through outputText and blocks until the process exits.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;

namespace PrintClient
{
    // Event Handler to a OutputHandler
    public delegate void OutputHandler(String txt);

    public class LocalPrintServerProgram : ILoggable
    {
        private String localPrintServerHome;
        private String javaHome;
        private Process localPrintServerProcess;
        // Call Event when an Event occurs.
        public event OutputHandler outputText;

        /// <summary>
        /// Minimum version; JRE.isOK compares only its first three characters.
        /// </summary>
        String javaVersion = "1.5";

        
        private String localClassPath;
        private String localCodePage;

        // Expected Libs under the lib folder.
        String[] libs ={    "avalon-framework-4.2.0.jar", 
                            "batik-all-1.7.jar", 
                            "commons-beanutils.jar", 
                            "commons-codec-1.3.jar", 
                            "commons-collections-3.1.jar", 
                            "commons-configuration-1.3.jar", 
                            "commons-io-1.3.1.jar", 
                            "commons-lang-2.2.jar", 
                            "commons-logging-1.0.4.jar", 
                            "commons-net-1.4.1.jar", 
                            "fop.jar", 
                            "selvilia-commons.jar", 
                            "log4j-1.2.15.jar", 
                            "serializer-2.7.0.jar", 
                            "truexml.jar",
                            "xalan-2.7.0.jar", 
                            "xercesImpl-2.7.1.jar", 
                            "xml-apis-1.3.04.jar", 
                            "xml-apis-ext-1.3.04.jar", 
                            "xmlgraphics-commons-1.3.1.jar",
                            "xsltc.jar" };

        public LocalPrintServerProgram()
        {

                     
            // Detect PrintServer_Home
            localPrintServerHome = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);

            // Set on this process before any check, so the Java child started in run inherits
            // PRINTSERVER_HOME; the variable stays set even if a later check throws.
            Environment.SetEnvironmentVariable("PRINTSERVER_HOME", localPrintServerHome);

            if (!Directory.Exists(localPrintServerHome))
                throw new DirectoryNotFoundException("Can't extract LocalPrintServer Home");

            // Detect JRE_HOME
            JRE myJre = new JRE();
            try
            {
                javaHome = myJre.getJavaHome();
            }
            catch (Exception e)
            {
                throw e;
            }

            // Verify if JRE is okay.
            try
            {
                // isOK wraps every failure, including a missing JRE, in JREException, so this
                // catch sees either that or the too-old exception thrown here.
                if (!myJre.isOK(javaVersion))
                    throw new JREException("Installed JRE version is lesser than " + javaVersion + ".");
            }
            catch (Exception e)
            {
                throw e;
            }

            // So, detect java.exe
            if (!File.Exists(javaHome + "\\bin\\java.exe"))
                throw new FileNotFoundException("No JRE available.");

            // So, detect rmiregistry
            if (!File.Exists(javaHome + "\\bin\\rmiregistry.exe"))
                throw new FileNotFoundException("No RMIRegistry available.");

            // Search for PrintServerFiles (Jar-Files)
            if (!File.Exists(localPrintServerHome + "\\printserver.jar"))
                throw new FileNotFoundException("Missing file: printserver.jar");
            else
                localClassPath = localPrintServerHome + "\\printserver.jar";

            // Libraries are only checked for existence under lib; the class path built above holds
            // printserver.jar alone.
            foreach (String lib in libs)
            {
                if (!File.Exists(localPrintServerHome + "\\lib\\" + lib))
                    throw new FileNotFoundException("Missing file: " + lib);
            }

            try
            {
                // A missing key or value yields null and then a NullReferenceException, which the
                // bare catch reports as the same codepage error as any registry failure.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(Constants.REG_KEY_PRINTCLIENT);
                Object encoding = key.GetValue(Constants.REG_VALUE_LOCAL_PS_CODEPAGE);
                key.Close();
                localCodePage = encoding.ToString();
            }
            catch
            {
                throw new Exception("Could not read Registry for codepage.");
            }
        
        }

        /// <summary>
        /// outputText is raised without a null check, so a handler must be attached before run; the
        /// first call reports startup before the process exists.
        /// </summary>
        public void run(String arguments)
        {
            // Invoke the Event 
            outputText("Starting LocalPrintServer.");

            localPrintServerProcess = new Process();
            localPrintServerProcess.StartInfo.FileName = javaHome + "\\bin\\java.exe";
            // The registry code page is appended last as -e "<codepage>", after the caller's
            // arguments.
            localPrintServerProcess.StartInfo.Arguments = "-cp \"" + localClassPath + "\" selvilia.printmanager.server.localprint.LocalPrintServer " + arguments + " -e \"" + localCodePage + "\"";
            localPrintServerProcess.StartInfo.CreateNoWindow = true;
            localPrintServerProcess.StartInfo.UseShellExecute = false;
            localPrintServerProcess.StartInfo.RedirectStandardOutput = true;
            localPrintServerProcess.StartInfo.RedirectStandardError = true;
            // Both streams use the same writeText handler, so output and error lines interleave in
            // arrival order on thread-pool threads.
            localPrintServerProcess.EnableRaisingEvents = true;
            localPrintServerProcess.OutputDataReceived += new DataReceivedEventHandler(writeText);
            localPrintServerProcess.ErrorDataReceived += new DataReceivedEventHandler(writeText);
            localPrintServerProcess.Start();
            // Asynchronous reading of both streams must begin after Start, and it keeps the child
            // from stalling on a full pipe.
            localPrintServerProcess.BeginOutputReadLine();
            localPrintServerProcess.BeginErrorReadLine();
            // The parameterless WaitForExit also waits for the redirected streams to close, so
            // every line has been forwarded when run returns; the caller's thread blocks
            // meanwhile.
            localPrintServerProcess.WaitForExit();
            localPrintServerProcess.Close();
           
        }

        /// <summary>
        /// Fully qualified because PrintClient has its own DataReceivedEventArgs. At the end of
        /// each stream e.Data is null, so outputText handlers also receive null.
        /// </summary>
        void writeText(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            // Invoke the Event 
            outputText(e.Data);
        }
    }
}
