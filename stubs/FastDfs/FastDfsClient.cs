// Working replacement for the FastDFS client (org.csource.fastdfs, org.csource.common): the
// storage is a folder on disk named by "base_path" in client.conf, one file per stored file.
using System;
using System.Collections.Generic;
using System.IO;

namespace org.csource.common
{
    /// <summary>
    /// 文件元数据项
    /// </summary>
    public class NameValuePair
    {
    }
}

namespace org.csource.fastdfs
{
    using org.csource.common;

    /// <summary>
    /// 客户端全局配置
    /// </summary>
    public static class ClientGlobal
    {
        /// <summary>
        /// 存储文件的目录
        /// </summary>
        internal static string BasePath { get; private set; }

        /// <summary>
        /// 读取ini格式的client.conf（key = value，#开头为注释）；base_path为相对路径时以配置文件所在目录为基准
        /// </summary>
        public static void init(string confFilename)
        {
            confFilename = confFilename.Replace('\\', Path.DirectorySeparatorChar);
            Dictionary<string, string> items = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(confFilename))
            {
                int pos = line.IndexOf('=');
                if (!line.TrimStart().StartsWith("#") && pos > 0)
                {
                    items[line.Substring(0, pos).Trim()] = line.Substring(pos + 1).Trim();
                }
            }
            // The real client requires tracker_server entries in the file; this stub needs only
            // base_path and throws InvalidDataException without it.
            if (!items.TryGetValue("base_path", out string basePath) || basePath == "")
            {
                throw new InvalidDataException("item \"base_path\" in " + confFilename + " not found");
            }
            BasePath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(confFilename)), basePath.Replace('\\', Path.DirectorySeparatorChar));
        }
    }

    public class TrackerClient
    {
        public TrackerServer getConnection()
        {
            // Unlike the real client, which opens a connection to a tracker here, this stub
            // returns an object with no connection.
            return new TrackerServer();
        }
    }

    public class TrackerServer
    {
        public void close()
        {
        }
    }

    public class StorageServer
    {
    }

    /// <summary>
    /// 存储客户端：文件存放在 base_path/组名/远程文件名
    /// </summary>
    public class StorageClient
    {
        private const string GroupName = "group1";

        public StorageClient(TrackerServer trackerServer, StorageServer storageServer)
        {
        }

        /// <summary>
        /// 上传文件，返回 {组名, 远程文件名}
        /// </summary>
        public string[] upload_file(byte[] file_buff, string file_ext_name, NameValuePair[] meta_list)
        {
            // The real client sends the bytes and meta_list to a storage server that chooses the
            // group and name; this stub ignores meta_list and always answers group1.
            string remoteName = "M00/00/00/" + Guid.NewGuid().ToString("N") + (string.IsNullOrEmpty(file_ext_name) ? "" : "." + file_ext_name);
            string path = LocalPath(GroupName, remoteName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, file_buff);
            return new string[] { GroupName, remoteName };
        }

        /// <summary>
        /// 从offset起下载download_bytes字节（0表示到文件末尾，超出部分截去）；文件不存在时为null
        /// </summary>
        public byte[] download_file(string group_name, string remote_filename, long file_offset, long download_bytes)
        {
            string path = LocalPath(group_name, remote_filename);
            if (!File.Exists(path))
            {
                return null;
            }
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                long available = Math.Max(0, fs.Length - file_offset);
                byte[] data = new byte[download_bytes == 0 ? available : Math.Min(download_bytes, available)];
                fs.Position = Math.Min(file_offset, fs.Length);
                fs.Read(data, 0, data.Length);
                return data;
            }
        }

        private static string LocalPath(string group_name, string remote_filename)
        {
            return Path.Combine(ClientGlobal.BasePath, group_name, remote_filename.Replace('/', Path.DirectorySeparatorChar));
        }
    }

    public class StorageClient1 : StorageClient
    {
        public StorageClient1(TrackerServer trackerServer, StorageServer storageServer) : base(trackerServer, storageServer)
        {
        }
    }
}
