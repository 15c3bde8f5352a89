/*
 * The client's FTP connection to a remote print server, over System.Net: plain FTP on port 21
 * with passive transfers. It keeps the current remote folder itself and sends every command as a
 * request below that folder, so a failure surfaces as the WebException that System.Net raises,
 * with the server's reply (such as "550 ...") in its message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace PrintClient
{
    public class FTPClient
    {
        public bool logined = false;
        private bool debug = false;
        private bool binaryMode = true;
        private String remoteHost;
        private String remoteUser;
        private String remotePass;
        private List<String> remoteDir = new List<String>();

        public void setDebug(bool debug)
        {
            this.debug = debug;
        }

        public void setRemoteHost(String remoteHost)
        {
            this.remoteHost = remoteHost;
        }

        public void setRemoteUser(String remoteUser)
        {
            this.remoteUser = remoteUser;
        }

        public void setRemotePass(String remotePass)
        {
            this.remotePass = remotePass;
        }

        public void setBinaryMode(bool binaryMode)
        {
            this.binaryMode = binaryMode;
        }

        /// <summary>
        /// Checks the user and password with the server; the remote folder starts at the user's home.
        /// </summary>
        public void login()
        {
            remoteDir.Clear();
            send(WebRequestMethods.Ftp.PrintWorkingDirectory, "").Close();
            logined = true;
        }

        /// <summary>
        /// Changes the current remote folder by a path relative to it, such as "status" or "../output".
        /// </summary>
        public void chdir(String path)
        {
            foreach (String part in path.Split('/'))
            {
                if (part == "..")
                    remoteDir.RemoveAt(remoteDir.Count - 1);
                else if (part != "" && part != ".")
                    remoteDir.Add(part);
            }
        }

        public void download(String remoteName, String localPath)
        {
            using (FtpWebResponse response = send(WebRequestMethods.Ftp.DownloadFile, remoteName))
            using (Stream local = File.Create(localPath))
            {
                response.GetResponseStream().CopyTo(local);
            }
        }

        /// <summary>
        /// Stores a local file under its own name in the current remote folder.
        /// </summary>
        public void upload(String localPath)
        {
            String name = localPath.Substring(localPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            FtpWebRequest request = createRequest(WebRequestMethods.Ftp.UploadFile, name);
            byte[] content = File.ReadAllBytes(localPath);
            using (Stream remote = request.GetRequestStream())
            {
                remote.Write(content, 0, content.Length);
            }
            request.GetResponse().Close();
        }

        public void deleteRemoteFile(String name)
        {
            send(WebRequestMethods.Ftp.DeleteFile, name).Close();
        }

        /// <summary>
        /// The names the server lists for the mask in the current remote folder; the server's
        /// refusal, when nothing matches, is thrown.
        /// </summary>
        public String[] getFileList(String mask)
        {
            List<String> names = new List<String>();
            using (FtpWebResponse response = send(WebRequestMethods.Ftp.ListDirectory, mask))
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                String line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0)
                        names.Add(Path.GetFileName(line));
                }
            }
            return names.ToArray();
        }

        public void close()
        {
            logined = false;
            remoteDir.Clear();
        }

        private FtpWebResponse send(String method, String name)
        {
            return (FtpWebResponse)createRequest(method, name).GetResponse();
        }

        private FtpWebRequest createRequest(String method, String name)
        {
            String path = String.Join("/", remoteDir.ToArray());
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + remoteHost + "/" + (path.Length > 0 ? path + "/" : "") + name);
            request.Method = method;
            request.Credentials = new NetworkCredential(remoteUser, remotePass);
            request.UseBinary = binaryMode;
            request.UsePassive = true;
            request.KeepAlive = false;
            if (debug)
                Console.WriteLine("FTP " + method + " " + request.RequestUri);
            return request;
        }
    }
}
