/*
 * Contract between the client's GUI and its model. It holds setters and getters for the selected
 * system, queue, stories, print style, printer, file type and directory, plus calls that print
 * PDFs and fetch stylesheets. The model reports back through the events, each carrying one message
 * string. EventHandler here is the one-string delegate declared in this file, which takes
 * precedence over System.EventHandler inside PrintClient.
 */
using System;
using System.Collections.Generic;

namespace PrintClient
{
    // Message handler
    public delegate void PrintClientGUIHandler(String message);
    public delegate void EventHandler(String message);
    
    public interface IPrintClientModel 
    {
        // Message Callback interface
        event EventHandler Message;
        event EventHandler Error;
        event EventHandler System;
        event EventHandler Queue;
        event EventHandler Printstyle;
        event EventHandler Printer;
        event EventHandler Stories;
        event EventHandler Filetype;

        // SYSTEMS
        void setSystem(String system);
        String getSystem();
        int getSystemStatus();

        // QUEUE
        void setQueue(String queue);
        String getQueue();

        // Stories
        List<Story> getStories();
        void setStories(List<Story> stories);

        // PRINTSTYLES
        void setPrintstyle(String printstyle);
        String getPrintstyle();

        // PRINTER
        void setPrinter(String printer);
        String getPrinter();

        // Prints
        String[] getPrintout();
        void printPDF(String fileName);
        /// <summary>
        /// Takes a copy count; the other overload takes only the file name.
        /// </summary>
        void printPDF(String fileName, Int32 copies);

        // Directories
        String getDirectory();
        void setDirectory(String dir);

        // Fetches stylesheets by printserver and shares the properties list between the Model and the GUI Controller
        Stylesheet[] getStylesheets(String system);

        // clear Directory content (only necessary if user change the tempdir in gui)
        void clearDirectory();
      
        // Filetype
        void setFiletype(int newFiletype);
        int getFiletype();
    }
}
