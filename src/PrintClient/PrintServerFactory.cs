using System;
using System.Collections;
using System.Text;
using System.IO;

namespace PrintClient
{
  /// <summary>
  /// Creates print server proxies for iNews systems.
  /// </summary>
  public class PrintServerFactory
  {
    private static Hashtable iNewsSystems = null;
    private static String localStylesheetDir = null;
    private static String tempDir = null;
    private static int downloadRetryTime = 500;

    /// <summary>
    /// Factory method to create a print server proxy object.
    /// </summary>
    /// <param name="iNewsSystem">The iNews system vhich the print server should use</param>
    public static IPrintServer getPrintServer( String iNewsSystem )
    {
      IPrintServer printServer = null;

      /* See if it's a local directory, if so, create a local print server */
      if ( Directory.Exists( iNewsSystem ) )
      {
        printServer = createLocalPrintServer( iNewsSystem );
      }
      else
      {
        printServer = createRemotePrintServer( iNewsSystem );
      }
      return printServer;
    }

    /// <summary>
    /// Create a local print server.
    /// </summary>
    /// <param name="iNewsSystem">The iNews system</param>
    private static IPrintServer createLocalPrintServer( String iNewsSystem )
    {
      LocalPrintServerProxy ps = new LocalPrintServerProxy();
      ps.setStylesheetDirectory( localStylesheetDir );
      return ps;
    }

    /// <summary>
    /// Create a remote print server.
    /// </summary>
    /// <param name="iNewsSystem">The iNews system</param>
    private static IPrintServer createRemotePrintServer( String iNewsSystem )
    {
      PrintServerProxy printServer = null;

      /* If the iNewsSystem is not null -> try to connect */
      if ( iNewsSystem != null )
      {
        bool foundOffline = false;
        bool found = false;

        object val = getHashtableValue( iNewsSystems, iNewsSystem );
        if ( val != null )
        {
          found = true;
          string[] values = (string[])val;
          for ( int i = 0; i < values.Length; i = i + 3 )
          {
            printServer = new PrintServerProxy( values[i], values[i + 1], values[i + 2] );
            printServer.setTempDirectory( tempDir );
            printServer.setDownloadRetryWaitTime( downloadRetryTime );

            /* Try to connect */
            if ( printServer.tryConnect() )
            {
              /* Connection was successful, check print server status. */
              if ( printServer.getStatus() == Constants.OFFLINE )
              {
                /* Remember the offline server and go on checking the others. */
                printServer.disconnect();
                foundOffline = true;
              }
              else
              {
                /* The printserver is online! */
                return printServer;
              }
            }
          }
        }

        /* No print server could be used */
        printServer = null;

        /* 
         * Report why no print server could be used.
         */
        if ( foundOffline )
        {
          throw new Exception( PrintClientResourceManager.getResources().GetString( "PRINTSERVER_OFFLINE" ) + iNewsSystem );
        }

        /* Some possible configurations were found but it was not possile to connect to any print server */
        if ( found )
        {
          throw new Exception( PrintClientResourceManager.getResources().GetString( "COULD_NOT_CONNECT" ) + iNewsSystem );
        }

        throw new Exception( PrintClientResourceManager.getResources().GetString( "ERROR_PRINTSERVER_NAME" )+ iNewsSystem );
      }
      return printServer;
    }

    private static Object getHashtableValue( Hashtable h, Object key )
    {
      IDictionaryEnumerator dictEnum = h.GetEnumerator();

      while ( dictEnum.MoveNext() )
      {
        if ( key is string )
        {
          if ( key.Equals( dictEnum.Key ) )
            return dictEnum.Value;
        }
        else if ( dictEnum.Key == key )
        {
          return dictEnum.Value;
        }
      }
      return null;
    }

    public static void setINewsSystems( Hashtable systems )
    {
      iNewsSystems = systems;
    }

    public static void setLocalStylesheetDir( String directory )
    {
      localStylesheetDir = directory;
    }

    public static void setTempDir( String directory )
    {
      tempDir = directory;
    }

    public static void setDownloadRetryTime( int t )
    {
      downloadRetryTime = t;
    }
  }
}
