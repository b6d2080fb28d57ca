/*
 * Wraps a FastDFS storage client for uploading and downloading byte buffers. The constructor loads
 * client.conf from the folder holding the executing assembly and opens a tracker connection, which
 * Close releases.
 */
using org.csource.common;
using org.csource.fastdfs;
using System;
using System.IO;
using System.Reflection;

namespace NorreNex
{
    class FastDfsHelper
    {
        private const string GroupName = "group1";
        private StorageClient1 storageClient;
        private TrackerServer trackerServer;

        public FastDfsHelper()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);

            // CodeBase is a URI, so its path is unescaped first; a folder name with spaces would
            // otherwise keep %20.
            string path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            ClientGlobal.init(path + "\\client.conf");
            TrackerClient trackerClient = new TrackerClient();
            this.trackerServer = trackerClient.getConnection();
            StorageServer storageServer = null;
            this.storageClient = new StorageClient1(this.trackerServer, storageServer);
        }

        
        public string[] Upload(byte[] buffer, string extname)
        {            
            // Returns {group, remote file name}, by which Download finds the file again.
            return storageClient.upload_file(buffer, extname, null);
        }

        
        public byte[] Download(string filename, long offset, long length)
        {
            // Strips "group1/" so a full id returned by Upload can be passed as is; downloads
            // always target group1.
            filename = filename.Replace(GroupName + "/", string.Empty);
            return storageClient.download_file(GroupName, filename, offset, length);
        }

       
        public void Close()
        {
            if (this.trackerServer != null)
            {
                this.trackerServer.close();
            }
        }
    }
}
