// Replacement for the document server's file service (PitServer.SDK.Service.File) and for its
// download endpoint: files are kept in the store and served over HTTP on port 8888, where the
// add-in fetches them with GET http://{sourceIpAddr}:8888/{fullPath} and a Range header.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PitServer.Replacement;
using PitServer.SDK.Bean.Response.FIle;
using PitServer.SDK.Configuation;
using PitServer.SDK.Constants;
using PitServer.SDK.Exceptions;

namespace PitServer.SDK.Service.File
{
    /// <summary>
    /// 文件服务：分块上传、文件信息、删除、分块下载
    /// </summary>
    public class FileService
    {
        private readonly ApiInfo _api;
        private readonly string _host;

        public FileService(ApiInfo apiInfo)
        {
            _api = apiInfo;
            _host = Store.ParseUrl(apiInfo.Url).Host;
            Session.FileHost = _host;
            FileHttpServer.Ensure(_host);
        }

        /// <summary>
        /// 文件放在当前登录服务器的存储里；未登录时放在文件服务器地址的存储里
        /// </summary>
        private ApiInfo StoreApi
        {
            get { return Session.Address != null ? null : new ApiInfo(_api.Url, null); }
        }

        public UploadBean ChunkUpload(Stream stream, long fileSize, string fileName, string fileMd5, string attachId, int chunkNumber, int chunks)
        {
            return Store.Run(StoreApi, false, true, ctx =>
            {
                string partDir = Path.Combine(ctx.Dir, "uploads");
                Directory.CreateDirectory(partDir);
                string part = Path.Combine(partDir, attachId + ".part");
                using (FileStream fs = new FileStream(part, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    fs.Position = (long)chunkNumber * SDKConstants.PUT_THRESHOLD;
                    stream.CopyTo(fs);
                }
                if (chunkNumber < chunks - 1)
                {
                    return new UploadBean { completed = false };
                }
                if (new FileInfo(part).Length != fileSize)
                {
                    System.IO.File.Delete(part);
                    throw new PitServerSDKException("上传的文件不完整：" + fileName);
                }
                string fileId = Ctx.NewId();
                Directory.CreateDirectory(Path.Combine(ctx.Dir, "files"));
                System.IO.File.Move(part, ctx.BlobPath(fileId));
                FileRec f = ctx.AddFile(fileId, fileName);
                if (!string.IsNullOrEmpty(fileMd5) && !string.Equals(fileMd5, f.md5, StringComparison.OrdinalIgnoreCase))
                {
                    ctx.Data.files.Remove(f);
                    System.IO.File.Delete(ctx.BlobPath(fileId));
                    throw new PitServerSDKException("上传的文件校验失败：" + fileName);
                }
                return new UploadBean { completed = true, fileId = fileId, fileName = fileName, fullPath = ctx.FullPath(fileId) };
            });
        }

        public FileBean GetFileInfoById(string fileId)
        {
            return Store.Run(StoreApi, false, false, ctx =>
            {
                // 没有此文件时服务器不返回文件信息
                FileRec f = ctx.Data.files.FirstOrDefault(x => x.fileId == fileId);
                return f == null ? null : new FileBean
                {
                    fileName = f.fileName,
                    fileSize = f.fileSize,
                    md5 = f.md5,
                    crc32 = f.crc32,
                    createTime = f.createTime,
                    fullPath = ctx.FullPath(fileId),
                    sourceIpAddr = _host
                };
            });
        }

        public bool Delete(string fileId)
        {
            return Store.Run(StoreApi, false, true, ctx =>
            {
                if (ctx.Data.files.RemoveAll(x => x.fileId == fileId) == 0)
                {
                    return false;
                }
                System.IO.File.Delete(ctx.BlobPath(fileId));
                return true;
            });
        }

        /// <summary>
        /// 从 8888 端口取文件的一段（offset 起 length 字节）
        /// </summary>
        public HttpWebResponse ChunkDownLoad(string fileId, string localPath, int length, int offset)
        {
            FileBean info = GetFileInfoById(fileId) ?? throw new PitServerSDKException("文件不存在：" + fileId);
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}:{1}/{2}", info.sourceIpAddr, FileHttpServer.Port, info.fullPath));
                request.AddRange(offset, offset + length - 1);
                request.Proxy = null;
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                throw new PitServerSDKException("下载文件失败：" + ex.Message, ex);
            }
        }
    }
}

namespace PitServer.Replacement
{
    /// <summary>
    /// 存储文件的 HTTP 下载端（每进程一个；端口已被占用时由占用它的进程提供）
    /// </summary>
    internal static class FileHttpServer
    {
        public const int Port = 8888;

        private static readonly object _sync = new object();
        private static bool _started;
        private static TcpListener _listener;

        public static void Ensure(string host)
        {
            lock (_sync)
            {
                if (_started)
                {
                    return;
                }
                _started = true;
                IPAddress ip;
                if (!IPAddress.TryParse(host, out ip))
                {
                    ip = IPAddress.Loopback;
                }
                try
                {
                    _listener = new TcpListener(ip, Port);
                    _listener.Start();
                }
                catch (SocketException)
                {
                    return;
                }
                new Thread(Accept) { IsBackground = true, Name = "PitServer file server" }.Start();
            }
        }

        private static void Accept()
        {
            while (true)
            {
                TcpClient client = _listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(Serve, client);
            }
        }

        private static void Serve(object state)
        {
            using (TcpClient client = (TcpClient)state)
            using (NetworkStream net = client.GetStream())
            {
                try
                {
                    StreamReader reader = new StreamReader(net, Encoding.ASCII);
                    string[] requestLine = (reader.ReadLine() ?? string.Empty).Split(' ');
                    long from = 0;
                    long? to = null;
                    string line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    {
                        if (line.StartsWith("Range:", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] range = line.Substring(line.IndexOf('=') + 1).Trim().Split('-');
                            from = long.Parse(range[0]);
                            to = range.Length > 1 && range[1].Length > 0 ? long.Parse(range[1]) : (long?)null;
                        }
                    }
                    string path = requestLine.Length > 1 ? Uri.UnescapeDataString(requestLine[1].Split('?')[0]).TrimStart('/') : string.Empty;
                    string file = Path.Combine(Store.Root, "PitServer", path.Replace('/', Path.DirectorySeparatorChar));
                    if (requestLine[0] != "GET" || path.Contains("..") || !System.IO.File.Exists(file))
                    {
                        Write(net, "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        return;
                    }
                    using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        long length = fs.Length;
                        long last = Math.Min(to ?? length - 1, length - 1);
                        bool partial = from > 0 || to != null;
                        if (from > last && length > 0)
                        {
                            Write(net, "HTTP/1.1 416 Range Not Satisfiable\r\nContent-Range: bytes */" + length + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            return;
                        }
                        long count = Math.Max(0, last - from + 1);
                        string head = partial
                            ? "HTTP/1.1 206 Partial Content\r\nContent-Range: bytes " + from + "-" + last + "/" + length + "\r\n"
                            : "HTTP/1.1 200 OK\r\n";
                        Write(net, head + "Content-Type: application/octet-stream\r\nAccept-Ranges: bytes\r\nContent-Length: " + count + "\r\nConnection: close\r\n\r\n");
                        fs.Position = from;
                        byte[] buffer = new byte[81920];
                        int read;
                        while (count > 0 && (read = fs.Read(buffer, 0, (int)Math.Min(buffer.Length, count))) > 0)
                        {
                            net.Write(buffer, 0, read);
                            count -= read;
                        }
                    }
                }
                catch (Exception)
                {
                    // 客户端断开或请求无效：只结束这次连接
                }
            }
        }

        private static void Write(NetworkStream net, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            net.Write(bytes, 0, bytes.Length);
        }
    }
}
