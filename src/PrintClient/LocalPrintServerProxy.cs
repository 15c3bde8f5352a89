/*
 * Serves the client's IPrintServer calls on the local machine: print styles come from a text list
 * in the stylesheet directory, and printouts come from running a local print server that writes a
 * PDF into the temp directory. setStylesheetDirectory and setTempDirectory must be called first,
 * because every path is built from those two fields and a null stylesheet directory makes style
 * lookup throw. printRequest builds one argument string and runs the server. It then judges
 * success only by whether the expected PDF exists, and returns file names relative to the temp
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Collections;
using System.Diagnostics;

namespace PrintClient
{
    public class LocalPrintServerProxy : IPrintServer
    {
        private String stylesheetDirectory;
        private String tempDirectory;

        /// <summary>
        /// Treats the system name as a directory path: ONLINE when that directory exists, OFFLINE
        /// otherwise, which includes null or invalid paths.
        /// </summary>
        public int getINewsStatus(String system)
        {
            if (Directory.Exists(system))
                return Constants.ONLINE;
            return Constants.OFFLINE;
        }

        public Stylesheet[] getPrintStyles(String system, String queue, int fileType)
        {
            return getPrintStyles(system, fileType);
        }

        /// <summary>
        /// Parses the style list in two passes. The first drops blank lines and lines starting with
        /// [ or @. The second splits each remaining line at its first tab, or at its first space
        /// when there is no tab. The file path depends on neither system nor fileType, so every
        /// system gets the same list.
        /// </summary>
        public Stylesheet[] getPrintStyles(String system, int fileType)
        {
            FileInfo system_file = getSystemStatusFile(system);
            if (!system_file.Exists)
                throw new Exception(PrintClientResourceManager.getResources().GetString("ERROR_LOCAL_STYLE_FILE") + getStylesheetDirectory());

            StreamReader streamReader = new StreamReader(system_file.FullName);
            String v_line;
            String v_total = "";
            while ((v_line = streamReader.ReadLine()) != null)
            {
                v_line = v_line.Trim();
                if (v_line.Length != 0 && !v_line.StartsWith("[") &&  !v_line.StartsWith("@"))
                    v_total += v_line + "\n";
            }
            streamReader.Close();

            // The joined text ends in a newline, so Split yields a trailing empty string; having
            // no separator, it is dropped at the index check like any single-word line.
            String[] lines = v_total.Split(new char[] { '\r', '\n' });
            ArrayList array = new ArrayList();
            for (int i = 0; i < lines.Length; i++)
            {
                String line = lines[i].Trim();
                if (!line.StartsWith("@"))
                {
                    // Split dose not work properly with \t
                    int v_index = line.IndexOf("\t");
                    if (v_index==-1)
                        v_index = line.IndexOf(" ");
                    if (v_index != -1)
                    {
                        // The text before the separator becomes the second constructor argument
                        // and the rest the first: news.xsl<tab>News layout gives Stylesheet("News
                        // layout", "news.xsl").
                        String token = line.Substring(0, v_index).Trim();
                        String token2 = line.Substring(v_index, line.Length - v_index).Trim();
                        array.Add(new Stylesheet(token2, token));
                    }
                }
            }

            return (Stylesheet[])array.ToArray(System.Type.GetType("PrintClient.Stylesheet"));
        }

        private FileInfo getSystemStatusFile(String system)
        {
            // Throws before any file access when setStylesheetDirectory has not been called.
            if (getStylesheetDirectory() == null)
                throw new Exception(PrintClientResourceManager.getResources().GetString("ERROR_LOCAL_STYLE_DIR"));
            return new FileInfo(getStylesheetDirectory() + "\\" + Constants.SYSTEM_FILE_NAME);
        }

        public int getStatus()
        {
            return Constants.ONLINE;
        }

        public String getTempDirectory()
        {
            return tempDirectory;
        }

        public String[] printRequest(String system, String queue, String style, int fileType)
        {
            return printRequest(system, queue, null, style, fileType);
        }

        public String[] printRequest(String system, String queue, List<Story> stories, String style, int fileType)
        {
            String stylesheet = getStylesheetDirectory() + "\\" + style;

            // Ticks give each request its own name, e.g. 638000000000000000.pdf; the same name is
            // later probed for the PDF and its .xml sidecar.
            DateTime v_now = DateTime.Now;
            String v_doc_file_name = v_now.Ticks + ".pdf";
            
            // Stylesheet path, system and queue have embedded double quotes escaped so each stays
            // inside its quoted argument; a null system or queue concatenates as an empty quoted
            // value.
            String v_params = "-t \"" + getTempDirectory() + "\" -s \"" + escapeArgument(stylesheet) + "\" -o \"" + getTempDirectory() + "\\" + v_doc_file_name + "\" -p \"" + escapeArgument(system) + "\" -q \"" + escapeArgument(queue) + "\"";
            v_params += " -type " + fileType;
            // Story ids go into one quoted, space-separated argument, so ids 12 and 34 give
            // -stories "12 34"; a null or empty list, as passed by the overload without stories,
            // leaves the argument out.
            if (stories != null && stories.Count > 0)
            {
                v_params += " -stories \"";
                for (int i = 0; i < stories.Count; i++)
                {
                    if (i > 0)
                        v_params += " ";
                    v_params += stories[i].id;
                }
                v_params += "\"";
            }

            LocalPrintServer v_processor = new LocalPrintServer();
            v_processor.Run(v_params);

            // The PDF's existence after Run returns is the only success test; if it is absent, an
            // exception carries the first non-empty logger message found.
            if (!File.Exists(getTempDirectory() + "\\" + v_doc_file_name))
            {
                // Try out to get error message
                string error_message = "";

                EventLogEntryCollection entries = v_processor.getLogger().Entries;
                // Reads backwards from entries[Count-2] down to entries[2]: with five entries it
                // reads indices 3 then 2, and with three or fewer it reads nothing and the message
                // stays empty.
                for (int i = 2; i < (entries.Count - 1); i++)
                {
                    error_message = entries[entries.Count-i].Message;

                    if (!String.IsNullOrEmpty(error_message))
                        break;
                }

                // Throw error 
                throw new Exception(PrintClientResourceManager.getResources().GetString("ERROR_LOCAL_PRINT") + "\n" + error_message);
            }

            // Returns bare names, not paths: the PDF first, then name.pdf.xml, but only when the
            // server wrote that file.
            ArrayList v_return = new ArrayList();
            v_return.Add(v_doc_file_name);
            if (File.Exists(getTempDirectory() + "\\" + v_doc_file_name + ".xml")) {
                v_return.Add(v_doc_file_name+".xml");               
            }
            return (String[])v_return.ToArray(typeof(String));

        }

        /// <summary>
        /// Backslash-escapes each double quote, so a"b becomes a\"b; null passes through unchanged.
        /// </summary>
        private static String escapeArgument(String value)
        {
            if (value == null)
                return value;
            return value.Replace("\"", "\\\"");
        }

        public void setTempDirectory(String directory)
        {
            this.tempDirectory = directory;
        }

        public String getStylesheetDirectory()
        {
            return stylesheetDirectory;
        }

        public void setStylesheetDirectory(String directory)
        {
            this.stylesheetDirectory = directory;
        }
    }
}
