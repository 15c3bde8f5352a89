/*
 * Operations a print server proxy offers: server and news-system status, the print-style list, and
 * print requests that return the names of generated files in the directory set by
 * setTempDirectory. In the local implementation, status values are Constants.ONLINE and OFFLINE.
 */
using System;
using System.Collections.Generic;

namespace PrintClient
{
   /// <summary>
   /// PrintClient Interface to a Printserver.
   /// An interface provides Proxy-Objects to a local print process (selvilia.printmanager.server.localprint.LocalPrintServer)
   /// or to a remote print process via Java-Remote.
   /// </summary>
   public interface IPrintServer
    {
      int getStatus();
      int getINewsStatus(string system);
      String[] printRequest(String system, String queue, String style, Int32 fileType);
      String[] printRequest(String system, String queue, List<Story> stories, String style, Int32 fileType);
      void setTempDirectory(String directory);
      String getTempDirectory();
      Stylesheet[] getPrintStyles(String system, Int32 fileType);
      Stylesheet[] getPrintStyles(String system, String queue, Int32 fileType);
    }
}
