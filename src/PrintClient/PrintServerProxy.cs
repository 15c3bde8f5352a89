using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;
using System.Threading;

namespace PrintClient
{
  /// <summary>
  /// Proxy object that handles communication with remote print servers
  /// </summary>
  public class PrintServerProxy : IPrintServer
  {
    /* The ftp client */
    private FTPClient ftpClient;

    /* The local temp directory */
    private String localDir;

    /* Local print server status file */
    private String statusFileName;

    /* Local print server system file */
    private String systemFileName;

    /* Status string on print server */
    private string statusString;

    /* The current directory on the remote server */
    private String currentDir;

    /* Download retry wait time */
    private int downloadRetryWaitTime = 500;

    /*
     * Constructor
     */
    public PrintServerProxy( String serverName, String user, String password )
    {
      ftpClient = new FTPClient();
      ftpClient.setDebug( true );
      ftpClient.setRemoteHost( serverName );
      ftpClient.setRemoteUser( user );
      ftpClient.setRemotePass( password );
    }

    ~PrintServerProxy()
    {
      if ( isConnected() )
      {
        disconnect();
      }
    }

    private void connect()
    {
      ftpClient.login();
      if ( Constants.PRINT_SERVER_DIR != null && Constants.PRINT_SERVER_DIR != "" )
      {
        ftpClient.chdir( Constants.PRINT_SERVER_DIR );
      }
    }

    /// <summary>
    /// Check if all mandatory fields are set to be able to connect.
    /// </summary>
    /// <returns>True if connection could be established, otherwise false.</returns>
    public bool tryConnect()
    {
      if ( isConnected() ) return true;

      try
      {
        connect();
      }
      catch ( Exception )
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Check if we are connected to PrintServer
    /// </summary>
    /// <returns>true if connected, false if not connected</returns>
    public bool isConnected()
    {
      return currentDir != null;
    }

    /// <summary>
    /// Change mode to one of Constants.STATUS_DIR, Constants.INPUT_DIR or Constants.OUTPUT_DIR
    /// </summary>
    /// <param name="dir">One Of Constants.STATUS_DIR, Constants.INPUT_DIR or Constants.OUTPUT_DIR</param>
    private void cd( string dir )
    {
      if ( dir != currentDir )
      {
        if ( dir == Constants.STATUS_DIR || dir == Constants.INPUT_DIR || dir == Constants.OUTPUT_DIR )
        {
          /* If we aren't logged in we need to login */
          if ( currentDir == null && !ftpClient.logined )
          {
            connect();
          }

          /* Only change directory if we're not
           * trying to change directory to the
           * current directory.
           */
          string path = dir;
          if ( currentDir != null && currentDir != "" )
            path = "../" + path;
          ftpClient.chdir( path );

          if ( dir == Constants.PRINT_SERVER_DIR )
          {
            currentDir = "";
            return;
          }
          currentDir = dir;
        }
      }
    }

    /// <summary>
    /// Download the status file if it doesn't exist and return the status.
    /// </summary>
    /// <param name="reload">Download new status file if true, otherwise check if a file exists.</param>
    /// <returns>Constants.ONLINE if printserver is online, otherwise Constants.OFFLINE</returns>
    private int getStatus( bool reload )
    {
      /* If we have already downloaded the status file, get new status from it */
      if ( statusString == null || reload )
      {
        cd( Constants.STATUS_DIR );
        ftpClient.setBinaryMode( false );
        ftpClient.download( Constants.STATUS_FILE_NAME, localDir + "\\" + getStatusFileName() );

        StreamReader reader = new StreamReader( localDir + "\\" + getStatusFileName() );
        statusString = reader.ReadToEnd();
        reader.Close();
      }


      if ( statusString.StartsWith( "online" ) )
      {
        return Constants.ONLINE;
      }
      return Constants.OFFLINE;
    }


    /// <summary>
    /// Get the timestamp line of the print server status, which tells when the
    /// available iNews systems were last changed.
    /// </summary>
    /// <returns>Returns the timestamp line of the status.</returns>
    public string getSystemFileStatus()
    {
      /* If there is no statusString (download of systems should have been done in getStatus()) */
      if ( statusString == null )
      {
        /* Run getStatus() */
        getStatus();
      }

      /* Calulate the string we should extract */
      int pos1 = statusString.IndexOf( "\n" );
      int pos2 = statusString.IndexOf( "\n", pos1 + 1 );
      if ( pos2 < 0 )
      {
        pos2 = statusString.Length;
      }

      return statusString.Substring( pos1, pos2 - pos1 ).Trim();
    }

    /// <summary>
    /// Get the system file from the server and save it in a file.
    /// </summary>
    /// <param name="localSystemFileName">File name where the system file should be stored.</param>
    public void getSystemFile( string localSystemFileName )
    {
      cd( Constants.STATUS_DIR );
      ftpClient.setBinaryMode( false );
      ftpClient.download( Constants.SYSTEM_FILE_NAME, localSystemFileName );
    }

    /// <summary>
    /// Check if the given iNews system is online or offline
    /// </summary>
    /// <param name="system">The iNews system</param>
    /// <returns>Constants.ONLINE if iNews system is online, Constants.OFFLINE if not.</returns>
    public int getINewsSystemStatus( string system )
    {
      /* If printserver is not online -> return error */
      if ( getStatus( false ) == Constants.OFFLINE )
      {
        throw new Exception( PrintClientResourceManager.getResources().GetString( "PRINTSERVER_OFFLINE" ) );
      }


      int systemStatusPos = statusString.IndexOf( system );
      /* If the system isn't configured on the print server -> return error */
      if ( systemStatusPos == -1 )
      {
        throw new Exception( PrintClientResourceManager.getResources().GetString( "SYSTEM_NOT_CONFIGURED" ) + system );
      }

      int systemStatusEndPos = systemStatusPos + system.Length;
      int statusEndPos = statusString.IndexOf( "\n", systemStatusEndPos );
      if ( statusEndPos == -1 )
      {
        statusEndPos = statusString.Length;
      }

      String iNewsSystemStatus = statusString.Substring( systemStatusEndPos, statusEndPos - systemStatusEndPos );
      if ( iNewsSystemStatus.IndexOf( "ONLINE" ) != -1 )
      {
        return Constants.ONLINE;
      }

      return Constants.OFFLINE;
    }

    /// <summary>
    /// Get output from PrintServer
    /// </summary>
    /// <param name="queue">Print Queue</param>
    /// <param name="style">Print Style</param>
    /// <param name="system">iNews system</param>
    /// <returns>Output stream from PrintServer</returns>
    private String[] getPrintout( String queue, String style, List<Story> stories, String system, int filetype )
    {
      String[] fileName = sendPrintRequest( queue, stories, style, system, filetype );
      String[] output = receivePrintOutput( fileName );

      return output;
    }

    /// <summary>
    /// Create a print request and upload it to the print server.
    /// </summary>
    /// <param name="queue">The print queue where the story text resides in iNews.</param>
    /// <param name="style">The stylesheet.</param>
    /// <param name="system">The iNews system where the story text resides.</param>
    /// <returns>The name of the pdf document that will be the printout.</returns>
    private String[] sendPrintRequest( String queue, List<Story> stories, String style, String system, int filetype )
    {
      /* If iNews system is not running -> return error */
      if ( getINewsSystemStatus( system ) == Constants.OFFLINE )
      {
        throw new Exception( PrintClientResourceManager.getResources().GetString( "SYSTEM_OFFLINE" ) + system );
      }

      /* Create the request file */
      cd( Constants.INPUT_DIR );
      string sendFileName = createFileName() + ".pdf";
      string fileName = localDir + "\\" + sendFileName;
      FileStream fs = File.Create( fileName );
      StreamWriter sw = new StreamWriter( fs );
      sw.Write( sendFileName + "\n" + queue + "\n" + style + "\n" + system + "\n" );

      /* Empty option lines. */
      sw.Write( "\n" );
      sw.Write( "\n" );
      sw.Write( "\n" );

      /* The filetype, default 0 = "pdf" */
      if ( filetype == Constants.PDF_AND_XML_REQUEST )
      {
        sw.Write( Constants.PDF_AND_XML_REQUEST_STRING + "\n" );
      }
      else
      {
        sw.Write( "\n" );
      }

      if ( stories != null && stories.Count > 0 )
      {
        sw.Write( "\n" );
        foreach ( Story story in stories )
        {
          sw.Write( story.id + "\n" );
        }
      }

      sw.Close();
      fs.Close();

      string lckFile = fileName + Constants.LOCK_FILE;
      FileStream fs2 = File.Create( lckFile );
      fs2.Close();
      ftpClient.upload( lckFile );
      ftpClient.upload( fileName );
      ftpClient.deleteRemoteFile( sendFileName + Constants.LOCK_FILE );
      File.Delete( fileName );
      File.Delete( lckFile );

      ArrayList arr = new ArrayList();
      arr.Add( sendFileName );
      if ( filetype == Constants.PDF_AND_XML_REQUEST )
        arr.Add( sendFileName + ".xml" );
      return (String[])arr.ToArray( typeof( string ) );
    }

    /// <summary>
    /// Download pdf file from print server
    /// </summary>
    /// <param name="fileName">The pdf file name to download.</param>
    /// <returns>The downloaded file in its original name.</returns>
    private String[] receivePrintOutput( String[] fileName )
    {
      /* Go to OUTPUT_DIR and retrive a new lock file and the pdf file from iNews */
      cd( Constants.OUTPUT_DIR );
      ftpClient.setBinaryMode( true );
      String lockFile = fileName[0] + Constants.LOCK_FILE;

      /* If lockFile exists, wait for it to be removed, then download file. */
      bool success = false;
      bool timeout = false;

      // Wait a maximum of 4 minutes
      TimeSpan span = new TimeSpan( 0, 4, 0 );

      for ( int i = 0; i < fileName.Length; i++ )
      {
        DateTime start = DateTime.Now;
        while ( !success && !timeout )
        {
          try
          {
            bool fileExist = false;
            bool lockFileExist = false;

            try
            {
              String[] ls = ftpClient.getFileList( fileName[i] );
              foreach ( String entry in ls )
              {
                if ( entry.Equals( fileName[i] ) )
                {
                  fileExist = true;
                  break;
                }
              }
            }
            catch
            {/* Do nothing */}

            if ( fileExist )
            {
              try
              {
                String[] ls = ftpClient.getFileList( lockFile );
                foreach ( String entry in ls )
                {
                  if ( entry.Equals( lockFile ) )
                  {
                    lockFileExist = true;
                  }
                }
              }
              catch
              {/* Do nothing */}
            }
            if ( fileExist && !lockFileExist )
            {
              ftpClient.download( fileName[i], localDir + "\\" + fileName[i] );
              success = true;
            }

            if ( !success )
            {
              if ( DateTime.Now - start > span )
              {
                timeout = true;
              }
              else
              {
                Thread.Sleep( downloadRetryWaitTime );
              }
            }
          }
          catch ( Exception e )
          {
            if ( e.ToString().StartsWith( "550" ) )
            {
              if ( DateTime.Now - start > span )
              {
                timeout = true;
              }
              else
              {
                Thread.Sleep( downloadRetryWaitTime );
              }
            }
            else
            {
              throw e;
            }
          }
        }

        if ( success )
        {
          /* Delete remote file */
          try
          {
            ftpClient.deleteRemoteFile( fileName[i] );
          }
          catch ( Exception )
          { }
        }
        else
        {
          return null;
        }
        success = false;
      }

      return fileName;
    }

    /// <summary>
    /// Disconnect from PrintServer
    /// </summary>
    public void disconnect()
    {
      /* Close ftp */
      try
      {
        ftpClient.close();
      }
      catch ( Exception )
      { }

      /* Delete local system and status files */
      FileInfo fi = null;
      try
      {
        fi = new FileInfo( localDir + "\\" + getSystemFileName() );
        fi.Delete();
      }
      catch ( Exception )
      { }

      try
      {
        fi = new FileInfo( localDir + "\\" + getStatusFileName() );
        fi.Delete();
      }
      catch ( Exception )
      { }

      currentDir = null; // Logout
    }

    /// <summary>
    /// Create a unique file name using the computer name and the current time.
    /// </summary>
    /// <returns>The file name</returns>
    private String createFileName()
    {
      return Dns.GetHostName() + DateTime.Now.Ticks;
    }

    /// <summary>
    /// Set the directory where temp files will be stored.
    /// </summary>
    /// <param name="localDir">The directory.</param>
    public void setLocalDir( string localDir )
    {
      this.localDir = localDir;
    }

    /// <summary>
    /// Get the current temp directory.
    /// </summary>
    /// <returns>The current temp directory.</returns>
    public string getLocalDir()
    {
      return localDir;
    }

    /// <summary>
    /// Get a name of the file that contains the print server status.
    /// </summary>
    /// <returns>A name of the print server status file.</returns>
    private string getStatusFileName()
    {
      if ( statusFileName == null )
      {
        statusFileName = createFileName() + "_status.txt";
      }
      return statusFileName;
    }

    /// <summary>
    /// Get a name of the file that contains system settings from the print server.
    /// </summary>
    /// <returns>A name of the file</returns>
    public string getSystemFileName()
    {
      if ( systemFileName == null )
      {
        systemFileName = createFileName() + "_system.txt";
      }
      return systemFileName;
    }

    /// <summary>
    /// Get stylesheet information for the list of iNews systems.
    /// You must alwayss run getStatus() before using this method.
    /// </summary>
    /// <param name="system">The system that will be checked.</param>
    private string getAvailableStylesheets( string system )
    {
      string availableStylesheets = null;
      string localSystemFileName = localDir + "\\" + getSystemFileName();
      FileInfo f = new FileInfo( localSystemFileName );
      string localSystem = null;

      /* Get system status */
      string status = "";
      try
      {
        status = getSystemFileStatus();
      }
      catch ( Exception e )
      {
        throw new Exception( PrintClientResourceManager.getResources().GetString( "ERROR_STATUS" ) + "\n" + e.Message );
      }
      if ( status == null )
      {
        return null;
      }

      /* Check if local file exist, if not, download new. */
      if ( f == null || !f.Exists )
      {
        try
        {
          getSystemFile( localSystemFileName );
          setLocalStatusFileInfo( localSystemFileName, status, system );
        }
        catch ( Exception e )
        {
          throw new Exception( PrintClientResourceManager.getResources().GetString( "ERROR_STYLESHEETS" ) + "\n" + e.Message );
        }
      }
      else
      {
        /* Compare timestamps to see if file should be fetched again */
        /* Get timestamp from printserver */
        long newTimestamp = 0;
        try
        {
          newTimestamp = Convert.ToInt64( status );
        }
        catch ( Exception e )
        {
          newTimestamp = -1;
          throw new Exception( e.Message );
        }

        /* Get timestamp from local file */
        long oldTimestamp = -1;
        try
        {
          string temp = null;
          getLocalStatusFileInfo( f.FullName, out temp, out availableStylesheets, out localSystem );
          if ( temp != null )
          {
            oldTimestamp = Convert.ToInt64( temp );
          }
        }
        catch ( Exception )
        {
          oldTimestamp = -1;
        }

        /* If the time stamps differ -> download new system file from print server */
        if ( oldTimestamp == -1 || newTimestamp == -1 || newTimestamp > oldTimestamp || !localSystem.Equals( system ) )
        {
          getSystemFile( localSystemFileName );
          setLocalStatusFileInfo( localSystemFileName, "" + newTimestamp, system );
        }
      }

      string temp2 = null;

      getLocalStatusFileInfo( localSystemFileName, out temp2, out availableStylesheets, out localSystem );
      return availableStylesheets;
    }

    private string getLocalStatusFileInfo( string fileName, out string timestamp, out string availableStylesheets, out string system )
    {
      StreamReader sr = new StreamReader( fileName );
      timestamp = sr.ReadLine();
      system = sr.ReadLine();
      availableStylesheets = sr.ReadToEnd();
      sr.Close();

      return timestamp;
    }

    private void setLocalStatusFileInfo( string fileName, string timestamp, string system )
    {
      try
      {
        /* Read old info */
        StreamReader sr1 = new StreamReader( fileName );
        string availableStylesheets = sr1.ReadToEnd();
        sr1.Close();

        /* Write new info */
        FileStream fs = new FileStream( fileName, FileMode.Create );
        StreamWriter sw = new StreamWriter( fs );
        sw.Write( timestamp );
        sw.Write( "\n" );
        sw.Write( system );
        sw.Write( "\n" );
        sw.Write( availableStylesheets );
        sw.Close();
        fs.Close();
      }
      catch ( Exception )
      {
        /*Do nothing */
      }
    }

    /// <summary>
    /// Get comma separated string of stylesheets for a given iNews system.
    /// </summary>
    /// <param name="system">iNews system</param>
    /// <returns>Stylesheets for the given iNews systems.</returns>
    public String getStylesheetsForSystem( String system )
    {
      string availableStylesheets = getAvailableStylesheets( system );
      if ( availableStylesheets != null && availableStylesheets != "" )
      {
        int pos1 = availableStylesheets.IndexOf( "[" + system + "]" );
        if ( pos1 == -1 )
          return "";
        pos1 = pos1 + system.Length + 2;
        int pos2 = availableStylesheets.IndexOf( "[", pos1 );

        if ( pos2 != -1 )
        {
          return availableStylesheets.Substring( pos1, pos2 - pos1 ).Trim();
        }
        else
        {
          return availableStylesheets.Substring( pos1 ).Trim();
        }
      }

      return "";
    }

    /// <summary>
    /// Sets the downloadRetryWaitTime
    /// This time is how long the program should wait until
    /// checking if the file has been updated on the print server.
    /// </summary>
    /// <param name="t">The new download retry time</param>
    public void setDownloadRetryWaitTime( int t )
    {
      downloadRetryWaitTime = t;
    }

    /// <summary>
    /// Gets the downloadRetryWaitTime
    /// This time is how long the program should wait until
    /// checking if the file has been updated on the print server.
    /// </summary>
    /// <returns>The download retry time</returns>
    public int getDowloadRetryWaitTime()
    {
      return downloadRetryWaitTime;
    }

    /// <summary>
    /// Get the status of the print server.
    /// </summary>
    /// <returns>The status of the print server.</returns>
    public int getStatus()
    {
      return getStatus( false );
    }

    /// <summary>
    /// Get the status of a given iNews system.
    /// </summary>
    /// <param name="system">The iNews system</param>
    /// <returns>The status of the iNews system.</returns>
    public int getINewsStatus( String system )
    {
      return getINewsSystemStatus( system );
    }

    /// <summary>
    /// Request a printout from the print server.
    /// </summary>
    /// <param name="system">The current iNews system</param>
    /// <param name="queue">The queue in which the original iNews story resides.</param>
    /// <param name="style">The current printstyle</param>
    /// <param name="fileType">The type of file to recevie, (pdf or pdf and xml)</param>
    /// <returns>The names of the printfiles when they are downloaded by the printclient.</returns>
		public string[] printRequest( string system, string queue, string style, int fileType )
    {
      return getPrintout( queue, style, null, system, fileType );
    }

    /// <summary>
    /// Request a printout from the print server.
    /// </summary>
    /// <param name="system">The current iNews system</param>
    /// <param name="queue">The queue in which the original iNews story resides.</param>
    /// <param name="stories">The list of stories that will be printed out.</param>
    /// <param name="style">The current printstyle</param>
    /// <param name="fileType">The type of file to recevie, (pdf or pdf and xml)</param>
    /// <returns>The names of the printfiles when they are downloaded by the printclient.</returns>
    public string[] printRequest( string system, string queue, List<Story> stories, string style, int fileType )
    {
      return getPrintout( queue, style, stories, system, fileType );
    }

    /// <summary>
    /// Set the directory where printouts will be stored when downloaded.
    /// </summary>
    /// <param name="directory">The directory</param>
    public void setTempDirectory(string directory)
    {
      localDir = directory;
    }

    /// <summary>
    /// Get the directory where printouts will be stored when downloaded.
    /// </summary>
    /// <returns>The directory</returns>
    public String getTempDirectory()
    {
      return localDir;
    }

    /// <summary>
    /// Get a list of stylesheets available on the print server for an iNews system.
    /// </summary>
    /// <param name="system">The iNews system</param>
    /// <param name="fileType">The printsytle file type (PDF or PDF and XML print request mode)</param>
    /// <returns>An array containing the stylesheet names</returns>
    public Stylesheet[] getPrintStyles( String system, int fileType )
    {
      string styles = getStylesheetsForSystem( system );
      string[] lines = styles.Split( new char[] { '\r', '\n' } );
      ArrayList arr = new ArrayList();
      for ( int i = 0; i < lines.Length; i++ )
      {
        string str = lines[i].Trim();
        if ( str.StartsWith( "@" ) )
          continue;

        int pos = str.IndexOf( "\t" );
        if ( pos == -1 )
        {
          pos = str.IndexOf( " " );
        }
        if ( pos != -1 )
        {
          string key = str.Substring( 0, pos ).Trim();
          string val = (str.Substring( pos, str.Length - pos )).Trim();
          arr.Add( new Stylesheet( val, key ) );
        }
      }

      return (Stylesheet[])arr.ToArray( System.Type.GetType( "PrintClient.Stylesheet" ) );
    }

    /// <summary>
    /// Get a list of stylesheets available on the print server for an iNews system and a (print)queue.
    /// </summary>
    /// <param name="system">The iNews system</param>
    /// <param name="queue">The iNews (print) queue</param>
    /// <param name="fileType">The printsytle file type (PDF or PDF and XML print request mode)</param>
    public Stylesheet[] getPrintStyles( String system, String queue, int fileType )
    {
      string styles = getStylesheetsForSystem( system );
      string[] lines = styles.Split( new char[] { '\r', '\n' } );
      ArrayList arr = new ArrayList();
      ArrayList arr2 = new ArrayList();
      bool querySpecific = true;
      bool queryGeneric = true;
      bool nomatch = false;
      for ( int i = 0; i < lines.Length; i++ )
      {
        string str = lines[i].Trim();
        if ( str.StartsWith( "@" ) )
        {
          nomatch = false;
          querySpecific = false;
          String currentRule = str.Substring( 1, str.Length - 1 ).Trim();

          if ( currentRule.ToLower().Equals( "nomatch" ) )
          {
            nomatch = true;
          }
          else
          {
            Regex r = new Regex( currentRule );
            MatchCollection mc = r.Matches( queue );
            IEnumerator enumerator = mc.GetEnumerator();
            bool found = false;
            while ( enumerator.MoveNext() )
            {
              string ms = enumerator.Current.ToString();
              if ( ms.Equals( queue ) )
              {
                found = true;
                queryGeneric = false;
                break;
              }
            }
            querySpecific = found;
          }
        }
        else if ( querySpecific == true || nomatch == true )
        {
          int pos = str.IndexOf( "\t" );
          if ( pos == -1 )
          {
            pos = str.IndexOf( " " );
          }
          if ( pos != -1 )
          {
            string key = str.Substring( 0, pos ).Trim();
            string val = (str.Substring( pos, str.Length - pos )).Trim();
            if ( querySpecific == true )
            {
              arr.Add( new Stylesheet( val, key ) );
            }
            else if ( nomatch == true )
            {
              arr2.Add( new Stylesheet( val, key ) );
            }
          }
        }
      }

      if ( queryGeneric == true )
      {
        arr.AddRange( arr2 );
      }

      return (Stylesheet[])arr.ToArray( System.Type.GetType( "PrintClient.Stylesheet" ) );
    }
  }
}
