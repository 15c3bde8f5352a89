/*
 * The logger that runs the local Java print server: Run creates a LocalPrintServerProgram,
 * registers it so that every line the Java process prints is logged, and runs it with the
 * arguments. What goes wrong on the way is logged as text. Every logged line is kept in
 * LoggedItems and written to the event log that getLogger returns; the closing line written after
 * each run lets a reader of the log skip the last entry and find the run's last message before it.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace PrintClient
{
    public class LocalPrintServer : ILogger
    {
        private static String logName = "PrintClient";
        private static String logSource = "LocalPrintServer";
        private ArrayList loggedItems = new ArrayList();
        private EventLog logger;

        public LocalPrintServer()
        {
            if (!EventLog.SourceExists(logSource))
                EventLog.CreateEventSource(logSource, logName);
            logger = new EventLog(logName);
            logger.Source = logSource;
        }

        public ArrayList LoggedItems
        {
            get { return loggedItems; }
        }

        public EventLog getLogger()
        {
            return logger;
        }

        public void logRegister(ILoggable obj)
        {
            obj.outputText += new OutputHandler(logText);
        }

        public void logUnRegister(ILoggable obj)
        {
            obj.outputText -= new OutputHandler(logText);
        }

        /// <summary>
        /// A null text (the end of one of the process's streams) is logged as an empty line.
        /// </summary>
        public void logText(String txt)
        {
            lock (loggedItems)
            {
                loggedItems.Add(txt);
                logger.WriteEntry(txt == null ? "" : txt);
            }
        }

        public void Run(String arguments)
        {
            try
            {
                LocalPrintServerProgram program = new LocalPrintServerProgram();
                logRegister(program);
                program.run(arguments);
                logUnRegister(program);
            }
            catch (Exception e)
            {
                logText(e.Message);
            }
            logText("LocalPrintServer finished.");
        }
    }
}
