using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;

namespace PrintClient
{
  /// <summary>
  /// Implementation of the model component for the PrintClient
  /// </summary>
  public class PrintClientModel : IPrintClientModel
  {
    //Attributes
    private string error = "";
    private string message = "";
    private string system;
    private string queue;
    private string printstyle;
    private string printer;
    private int    filetype;
    private string directory;
    private IPrintServer printServer;
    private string pdfReader;
    private List<Story> stories;

    public event EventHandler Message;
    public event EventHandler Error;
    public event EventHandler System;
    public event EventHandler Queue;
    public event EventHandler Printstyle;
    public event EventHandler Printer;
    public event EventHandler Stories;
    public event EventHandler Filetype;

    ~PrintClientModel()
    {
      try
      {
        clearDirectory();
      }
      catch ( Exception )
      {
        /* No folder to clear; an exception here would end the process */
      }
    }
   
    /// <summary>
    /// Request a printout from the print server and check the downloaded file for errors.
    /// </summary>
    /// <returns>The names of the downloaded files.</returns>
    public string[] getPrintout()
    {
      String[] output = null;
      try
      {
        if (getPrintServer() == null)
        {
          return null;
        }
        if ( getPrintServer().getStatus() == Constants.OFFLINE )
        {
          setError( "Der PrintServer ist offline." );
          Environment.Exit( 2 );
         }
     
        output = getPrintServer().printRequest( system, queue, stories, printstyle, getFiletype() );
      }
      catch ( Exception e )
      {
        setError( PrintClientResourceManager.getResources().GetString( "ERROR" ) + " " + e.Message);
        return null;
      }

      if ( output != null && output.Length > 0 )
      {
        FileInfo pdfFile = new FileInfo( directory + "\\" + output[0] );
        StreamReader reader = null;

        try
        {
          reader = pdfFile.OpenText();
          string str = reader.ReadToEnd();

          /* Check for error */
          if (str.StartsWith("ERROR "))
          {
            setError( PrintClientResourceManager.getResources().GetString( "ERROR" ) + " " + str.Substring(5).Trim() );
            return null;
          }
        }
        catch ( Exception e )
        {
          Console.WriteLine( e.Message );
        }
        finally
        {
          if ( reader != null )
          {
            reader.Close();
          }
        }
      }
      else
      {
        setError( PrintClientResourceManager.getResources().GetString("ERROR_DOWNLOAD") );
      }
      return output;
    }

    /// <summary>
    /// Delete a temporary file if nothing else refers to it.
    /// </summary>
    /// <param name="fileName">The name of the file to try to remove</param>
    /// <returns>false if the file could not be removed.</returns>
    private bool deleteFile( string fileName )
    {
      FileInfo fileInfo = new FileInfo( fileName );
      try
      {
        FileStream fs = fileInfo.Open( FileMode.Open, FileAccess.Read, FileShare.None );
        fs.Close();
        fileInfo.Delete();
      }
      catch ( Exception )
      {
        /* Someone has locked the file or the file has already been removed */
        return !fileInfo.Exists;
      }
      return true;
    }

    /// <summary>
    /// Print a PDF file
    /// </summary>
    /// <param name="fileName">PDF file name</param>
    public void printPDF( string fileName )
    {
      printPDF( fileName, 1 );
    }

    /// <summary>
    /// Print a PDF file a given number of times.
    /// </summary>
    /// <param name="fileName">PDF file name</param>
    /// <param name="copies">The number of copies to print out.</param>
    public void printPDF( string fileName, int copies )
    {
      if ( fileName == null )
        return;

      string path = directory + "\\" + fileName;
      if ( getPrinter() == null )
      {
        ProcessStartInfo info = new ProcessStartInfo( getPdfReader(), "/n \"" + path + "\"" );
        /* Starting process that opens the pdf file */
        Process process = new Process();
        process.StartInfo = info;
        process.Start();
        process.WaitForExit();
        deleteFile( path );
        return;
      }

      /* Start the pdf reader in print mode */
      Process pp = null;
      ProcessStartInfo info2 = new ProcessStartInfo( getPdfReader(), "/s /h" );
      pp = new Process();
      pp.StartInfo = info2;
      pp.Start();
      Thread.Sleep( 1000 );

      /* Print the file */
      for ( int i = 0; i < copies; i++ )
      {
        String currentPrinter = getPrinter();
        string printString = "/n /t \"" + path + "\" \"" + currentPrinter + "\"";
        ProcessStartInfo info = new ProcessStartInfo( getPdfReader(), printString );
        Process process = new Process();
        process.StartInfo = info;
        process.Start();
        process.WaitForExit();
        process.Close();
      }

      if ( pp != null && !pp.HasExited )
      {
        try
        {
          pp.Kill();
        }
        catch ( Exception )
        { }
      }

      deleteFile( path );
    }

    /// <summary>
    /// Getter/setter for PDF reader
    /// </summary>
    public string getPdfReader()
    {
      return pdfReader;
    }

    public void setPDFReader( string pdfReaderProgramName )
    {
      pdfReader = pdfReaderProgramName;
    }

    /// <summary>
    /// Set a new error string.
    /// </summary>
    /// <param name="error">The new error string.</param>
    public void setError( string error )
    {
      this.error = error;
      if ( Error != null )
        Error.Invoke( error );
    }

    /// <summary>
    /// Set a new message.
    /// </summary>
    /// <param name="message">The new message.</param>
    public void setMessage( string message )
    {
      this.message = message;
      if ( Message != null )
        Message.Invoke( message );
    }

    /// <summary>
    /// Set the current iNews system.
    /// </summary>
    /// <param name="system">The new system.</param>
    public void setSystem( string system )
    {
      if ( this.system == null || !this.system.Equals( system ) )
      {
        this.system = system;
        resetPrintServer();
        if ( System != null )
          System.Invoke( system );
      }
    }

    /// <summary>
    /// Get the current iNews system.
    /// </summary>
    /// <returns>The current iNews system.</returns>
    public string getSystem()
    {
      return system;
    }

    /// <summary>
    /// Return the status of the print system.
    /// </summary>
    /// <returns> >-1 is the status of the iNews system, -1 on error</returns >
    public int getSystemStatus()
    {
      try
      {
        if ( getPrintServer() == null )
        {
          return -1;
        }
        return getPrintServer().getINewsStatus( system );
      }
      catch ( Exception e )
      {
        setError( e.Message );
        return -1;
      }
    }

    /// <summary>
    /// Set the stories that will be printed out.
    /// </summary>
    /// <param name="stories">A list of stories.</param>
    public void setStories( List<Story> stories )
    {
      if ( this.stories != stories )
      {
        this.stories = stories;
        String storyString = "";
        if ( this.stories != null )
        {
          foreach ( Story story in stories )
          {
            storyString += story.id + "\n";
          }
        }
        if ( Stories != null )
          Stories.Invoke( storyString );
      }
    }

    /// <summary>
    /// Get the stories that should be printed out.
    /// </summary>
    /// <returns>A list of stories.</returns>
    public List<Story> getStories()
    {
      return stories;
    }

    /// <summary>
    /// Set the current print queue.
    /// </summary>
    /// <param name="queue">The new print queue.</param>
    public void setQueue( string queue )
    {
      if ( this.queue == null || !this.queue.Equals( queue ) )
      {
        this.queue = queue;
        if ( Queue != null )
          Queue.Invoke( queue );
      }
    }

    /// <summary>
    /// Get the current print queue.
    /// </summary>
    /// <returns>the current print queue.</returns>
    public string getQueue()
    {
      return queue;
    }

    /// <summary>
    /// Set the current print style.
    /// </summary>
    /// <param name="printstyle">The new style</param>
    public void setPrintstyle( string printstyle )
    {
      if ( this.printstyle == null || !this.printstyle.Equals( printstyle ) )
      {
        this.printstyle = printstyle;
        if ( Printstyle != null )
          Printstyle.Invoke( printstyle );
      }
    }

    /// <summary>
    /// Get the print style.
    /// </summary>
    /// <returns>The print style.</returns>
    public string getPrintstyle()
    {
      return printstyle;
    }

    /// <summary>
    /// Set a new printer.
    /// </summary>
    /// <param name="printer">The new printer</param>
    public void setPrinter( string printer )
    {
      if ( this.printer == null || !this.printer.Equals( printer ) )
      {
        this.printer = printer;
        if ( Printer != null )
          Printer.Invoke( printer );
      }
    }

    /// <summary>
    /// Get the current printer.
    /// </summary>
    /// <returns>The current printer</returns>
    public string getPrinter()
    {
      return printer;
    }

    /// <summary>
    /// Set the file type to request from the print server.
    /// </summary>
    /// <param name="newFiletype">The file type</param>
    public void setFiletype( int newFiletype )
    {
      if ( filetype != newFiletype )
      {
        filetype = newFiletype;
        if ( Filetype != null )
          Filetype.Invoke( filetype.ToString() );
      }
    }

    /// <summary>
    /// Get the file type to request from the print server.
    /// </summary>
    /// <returns>The file type</returns>
    public int getFiletype()
    {
      return filetype;
    }

    /// <summary>
    /// Get the error string.
    /// </summary>
    /// <returns>The error string.</returns>
    public string getError()
    {
      return error;
    }

    /// <summary>
    /// Get the message.
    /// </summary>
    /// <returns>The message.</returns>
    public string getMessage()
    {
      return message;
    }

    /// <summary>
    /// Get the current directory
    /// </summary>
    /// <returns>The current temp directory.</returns>
    public string getDirectory()
    {
      return directory;
    }

    /// <summary>
    /// Set the temp directory
    /// </summary>
    /// <param name="dir">The new temp directory</param>
    public void setDirectory( string dir )
    {
      directory = dir;
      if ( printServer != null )
      {
        getPrintServer().setTempDirectory( directory );
      }
    }
    /// <summary>
    /// Remove all printouts in the temp directory.
    /// </summary>
    public void clearDirectory()
    {
      DirectoryInfo dir = new DirectoryInfo( getDirectory() );
      FileInfo[] files = dir.GetFiles();
      String pdfExtension = ".pdf";

      /* Subtract a second from the time */

      DateTime nowMinusOneSecond = DateTime.Now.Subtract( new TimeSpan( 0, 0, 1 ) );

      for ( int i = 0; i < files.Length; i++ )
      {
        if ( files[i].Extension.Equals( pdfExtension ) && files[i].CreationTime < nowMinusOneSecond )
        {
          deleteFile( files[i].FullName );
        }
      }
    }

    /// <summary>
    /// Invalidate the current print server proxy.
    /// </summary>
    private void resetPrintServer()
    {
      printServer = null;
    }

    /// <summary>
    /// Get the current print server proxy.
    /// </summary>
    /// <returns>The print server proxy.</returns>
    public IPrintServer getPrintServer()
    {
      if ( printServer == null )
      {
        if ( system != null )
        {
          try
          {
            printServer = PrintServerFactory.getPrintServer( system );
            printServer.setTempDirectory( getDirectory() );
          }
          catch ( Exception e )
          {
            setError( e.Message );
          }
        }
      }
      return printServer;
    }

    /// <summary>
    /// Get the stylesheets for the given system and the current queue.
    /// </summary>
    /// <param name="system">The iNews system</param>
    /// <returns>The stylesheets</returns> 
    public Stylesheet[] getStylesheets(string system)
    {
      Stylesheet[] styles = null;
      try
      {
        if ( getPrintServer() == null )
        {
          return null;
        }
        styles = getPrintServer().getPrintStyles( system, queue, Constants.PDF_FILE );
      }
      catch ( Exception e )
      {
        setError( e.Message );
      }

      return styles;
    }

  }
}
