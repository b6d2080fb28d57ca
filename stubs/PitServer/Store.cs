// Replacement for the document server itself (behind the PitServer.SDK client): the on-disk store
// shared by every host process on the machine, one per server address, seeded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using PitServer.SDK.Bean.Request.DDC;
using PitServer.SDK.Bean.Request.Edata;
using PitServer.SDK.Bean.Response.Base;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Configuation;
using PitServer.SDK.Exceptions;
using PitServer.SDK.Utils;

namespace PitServer.Replacement
{
    #region 存储记录

    internal class UserRec
    {
        public string id;
        public string account;
        public string realName;
        public string password;
        public string sign;
        public bool isAdmin;
    }

    internal class SessionRec
    {
        public string token;
        public string userId;
        public string createTime;
    }

    internal class ProjectRec : ProjectBean
    {
        public List<string> members = new List<string>();
    }

    internal class FolderRec
    {
        public string folderId;
        public string projectId;
        public string upFolderId;
        public string folderName;
        public int folderIndex;
        public string specialtyCode;
        public string modelVolumeCode;
        public string originalVolumeId;
    }

    internal class VolumeRec : VolumeBean
    {
        public string projectId;
        public string specialtyCode;
        public string volumeCode;
    }

    /// <summary>
    /// 权限：userId 为 "*" 时对所有人；objectId 为目录 Id 或文档 origId
    /// </summary>
    internal class RightRec
    {
        public string userId;
        public string objectId;
        public string codes;
    }

    internal class DicRec : DictionaryBean
    {
        public string dicCode;
    }

    internal class FileRec
    {
        public string fileId;
        public string fileName;
        public long fileSize;
        public string md5;
        public long crc32;
        public long createTime;
        /// <summary>
        /// 仅种子数据：文件内容（文本），播种时写成文件后清空
        /// </summary>
        public string content;
    }

    internal class DocRec : DocumentBeanEx
    {
        public string currentDetailId;
        public bool deleted;
    }

    internal class DetailRec : DocumentdetailBean
    {
    }

    internal class PublishRec : PublishBean
    {
        public string bfileId;
        public string bfileName;
        public string bfileHashcode;
        public string bfileSize;
    }

    internal class WorkspaceRec : WorkspaceBean
    {
        public int workspaceType;
        public string version;
        public string zipFileId;
        public string lastUpdateTime;
    }

    internal class DirRec : WorkDirBean
    {
        public string workspaceId;
    }

    internal class VariateTypeRec : VariateTypeBean
    {
        public string softwareversionCode;
    }

    /// <summary>
    /// 工作空间绑定：targetId 为项目、目录或文档 Id
    /// </summary>
    internal class BindRec
    {
        public string workspaceId;
        public string targetId;
        public string type;
    }

    internal class SeedEntry
    {
        public string path;
        public string content;
    }

    internal class BasicRec : WKBasicResource
    {
        /// <summary>
        /// 仅种子数据：压缩包内容，播种时生成 ZIP 后清空
        /// </summary>
        public List<SeedEntry> entries;
    }

    internal class CodeRec : IdenfyTypeCodeBean
    {
        public string projectId;
        public string subsegmentCode;
    }

    internal class KksRec
    {
        public string projectId;
        public string code;
        public string facilitiesObjectType;
    }

    internal class AttrTypeRec
    {
        public string devopsKey;
        public AttributeTypeRequest type;
    }

    internal class StoreData
    {
        public List<UserRec> users = new List<UserRec>();
        public List<SessionRec> sessions = new List<SessionRec>();
        public List<ProjectRec> projects = new List<ProjectRec>();
        public List<FolderRec> folders = new List<FolderRec>();
        public List<VolumeRec> volumes = new List<VolumeRec>();
        public List<RightRec> rights = new List<RightRec>();
        public List<DicRec> dictionaries = new List<DicRec>();
        public List<FileRec> files = new List<FileRec>();
        public List<DocRec> documents = new List<DocRec>();
        public List<DetailRec> details = new List<DetailRec>();
        public List<PublishRec> publishes = new List<PublishRec>();
        public List<DocumentRefRequest> refs = new List<DocumentRefRequest>();
        public List<WorkspaceRec> workspaces = new List<WorkspaceRec>();
        public List<DirRec> workdirs = new List<DirRec>();
        public List<WorkDirFileBean> workdirFiles = new List<WorkDirFileBean>();
        public List<VariateBean> variates = new List<VariateBean>();
        public List<VariateTypeRec> variateTypes = new List<VariateTypeRec>();
        public List<VariateValueBean> variateValues = new List<VariateValueBean>();
        public List<BindRec> bindings = new List<BindRec>();
        public List<BasicRec> basicResources = new List<BasicRec>();
        public List<CodeRec> identifyCodes = new List<CodeRec>();
        public List<EncodrulesBean> encodeRules = new List<EncodrulesBean>();
        public List<KksRec> kksCodes = new List<KksRec>();
        public List<AttrTypeRec> attributeTypes = new List<AttrTypeRec>();
    }

    #endregion

    /// <summary>
    /// 当前进程的登录会话（无 ApiInfo 构造的服务使用）
    /// </summary>
    internal static class Session
    {
        public static string Address;
        public static string Token;
        public static string Host;
        public static string FileHost;
    }

    /// <summary>
    /// 一次服务调用的上下文：已加锁加载的存储、当前用户
    /// </summary>
    internal class Ctx
    {
        public StoreData Data;
        public string Address;
        public string Dir;
        public UserRec User;
        public string FileHost;

        public string UserId
        {
            get { return User == null ? null : User.id; }
        }

        public static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        public string UserName(string id)
        {
            UserRec u = Data.users.FirstOrDefault(x => x.id == id);
            return u == null ? null : u.realName;
        }

        public string BlobPath(string fileId)
        {
            return Path.Combine(Dir, "files", fileId);
        }

        public string FullPath(string fileId)
        {
            return Address + "/files/" + fileId;
        }

        public FileRec File(string fileId)
        {
            FileRec f = Data.files.FirstOrDefault(x => x.fileId == fileId);
            if (f == null)
            {
                throw new PitServerSDKException("文件不存在：" + fileId);
            }
            return f;
        }

        /// <summary>
        /// 把一个文件登记进存储（文件已在 BlobPath 下）
        /// </summary>
        public FileRec AddFile(string fileId, string fileName)
        {
            byte[] bytes = System.IO.File.ReadAllBytes(BlobPath(fileId));
            FileRec f = new FileRec();
            f.fileId = fileId;
            f.fileName = fileName;
            f.fileSize = bytes.LongLength;
            using (var md5 = MD5.Create())
            {
                f.md5 = MD5Util.Hex(md5.ComputeHash(bytes));
            }
            f.crc32 = Zip.Crc32(bytes);
            f.createTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            Data.files.RemoveAll(x => x.fileId == fileId);
            Data.files.Add(f);
            return f;
        }

        public FileRec AddFile(string fileName, byte[] bytes)
        {
            string fileId = NewId();
            Directory.CreateDirectory(Path.Combine(Dir, "files"));
            System.IO.File.WriteAllBytes(BlobPath(fileId), bytes);
            return AddFile(fileId, fileName);
        }

        public string DicName(string dicCode, string value)
        {
            DicRec d = Data.dictionaries.FirstOrDefault(x => x.dicCode == dicCode && x.dictionarydataValue == value);
            return d == null ? null : d.dictionarydataName;
        }

        public static T Copy<T>(object source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }

    /// <summary>
    /// 磁盘存储：&lt;root&gt;/PitServer/&lt;host_port&gt;/store.json 与 files/，跨进程以锁文件互斥
    /// </summary>
    internal static class Store
    {
        private static readonly object _sync = new object();

        public static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("NORRENEX_STORE");
                if (string.IsNullOrEmpty(root))
                {
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorreNex.Stubs");
                }
                return root;
            }
        }

        public static Uri ParseUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new PitServerSDKException("未配置服务器地址");
            }
            Uri uri;
            if (!Uri.TryCreate(url.Contains("://") ? url : "http://" + url, UriKind.Absolute, out uri) || string.IsNullOrEmpty(uri.Host))
            {
                throw new PitServerSDKException("服务器地址无效：" + url);
            }
            return uri;
        }

        /// <summary>
        /// 服务器地址 host:port 作为存储目录名
        /// </summary>
        public static string AddressOf(string url)
        {
            Uri uri = ParseUrl(url);
            string address = uri.Host + "_" + uri.Port;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                address = address.Replace(c, '_');
            }
            return address;
        }

        /// <summary>
        /// 以当前会话（或给定 ApiInfo）的用户执行一次存储操作；write 为 true 时保存
        /// </summary>
        public static T Run<T>(ApiInfo api, bool needUser, bool write, Func<Ctx, T> action)
        {
            try
            {
                string address = api != null && !string.IsNullOrEmpty(api.Url) ? AddressOf(api.Url) : Session.Address;
                if (address == null)
                {
                    throw new PitServerSDKException("尚未登录服务器");
                }
                string token = api != null && !string.IsNullOrEmpty(api.Token) ? api.Token : Session.Token;
                lock (_sync)
                {
                    string dir = Path.Combine(Root, "PitServer", address);
                    Directory.CreateDirectory(dir);
                    using (FileStream lockFile = Lock(Path.Combine(dir, "store.lock")))
                    {
                        Ctx ctx = new Ctx();
                        ctx.Address = address;
                        ctx.Dir = dir;
                        ctx.FileHost = Session.FileHost ?? Session.Host ?? "127.0.0.1";
                        ctx.Data = Load(ctx);
                        if (needUser)
                        {
                            SessionRec s = ctx.Data.sessions.FirstOrDefault(x => x.token == token);
                            ctx.User = s == null ? null : ctx.Data.users.FirstOrDefault(x => x.id == s.userId);
                            if (ctx.User == null)
                            {
                                throw new PitServerSDKException("登录已失效，请重新登录");
                            }
                        }
                        T result = action(ctx);
                        if (write)
                        {
                            Save(ctx);
                        }
                        return result;
                    }
                }
            }
            catch (PitServerSDKException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new PitServerSDKException("服务器处理失败：" + ex.Message, ex);
            }
        }

        public static void Run(ApiInfo api, Action<Ctx> action)
        {
            Run<object>(api, true, true, ctx =>
            {
                action(ctx);
                return null;
            });
        }

        public static T Read<T>(ApiInfo api, Func<Ctx, T> action)
        {
            return Run(api, true, false, action);
        }

        private static FileStream Lock(string path)
        {
            DateTime deadline = DateTime.Now.AddSeconds(60);
            while (true)
            {
                FileStream fs = null;
                try
                {
                    fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    // Mono 只在进程内检查共享方式，再加一道跨进程的字节锁
                    fs.Lock(0, 1);
                    return fs;
                }
                catch (IOException)
                {
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                    if (DateTime.Now > deadline)
                    {
                        throw new PitServerSDKException("服务器存储忙，请稍后再试");
                    }
                    Thread.Sleep(20);
                }
            }
        }

        private static StoreData Load(Ctx ctx)
        {
            string path = Path.Combine(ctx.Dir, "store.json");
            if (System.IO.File.Exists(path))
            {
                return JsonConvert.DeserializeObject<StoreData>(System.IO.File.ReadAllText(path, Encoding.UTF8));
            }
            ctx.Data = JsonConvert.DeserializeObject<StoreData>(SeedText());
            Seed(ctx);
            Save(ctx);
            return ctx.Data;
        }

        private static void Save(Ctx ctx)
        {
            string path = Path.Combine(ctx.Dir, "store.json");
            string tmp = path + ".tmp";
            System.IO.File.WriteAllText(tmp, JsonConvert.SerializeObject(ctx.Data, Formatting.Indented), Encoding.UTF8);
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
            System.IO.File.Move(tmp, path);
        }

        private static string SeedText()
        {
            var asm = typeof(Store).Assembly;
            using (Stream s = asm.GetManifestResourceStream("PitServer.seed.json"))
            {
                if (s != null)
                {
                    using (StreamReader r = new StreamReader(s, Encoding.UTF8))
                    {
                        return r.ReadToEnd();
                    }
                }
            }
            string path = Path.Combine(Path.GetDirectoryName(asm.Location), "PitServer", "seed.json");
            return System.IO.File.ReadAllText(path, Encoding.UTF8);
        }

        /// <summary>
        /// 首次使用：写出种子文件、生成资源包 ZIP、解析本机工作目录
        /// </summary>
        private static void Seed(Ctx ctx)
        {
            foreach (FileRec f in ctx.Data.files.ToList())
            {
                Directory.CreateDirectory(Path.Combine(ctx.Dir, "files"));
                System.IO.File.WriteAllBytes(ctx.BlobPath(f.fileId), Encoding.UTF8.GetBytes(f.content ?? string.Empty));
                ctx.AddFile(f.fileId, f.fileName);
            }
            foreach (DicRec d in ctx.Data.dictionaries.Where(x => x.dicCode == "WORK_DIR_PATH"))
            {
                string path = Path.IsPathRooted(d.dictionarydataValue) ? d.dictionarydataValue : Path.Combine(Root, d.dictionarydataValue);
                Directory.CreateDirectory(path);
                d.dictionarydataValue = path;
            }
            foreach (WorkspaceRec ws in ctx.Data.workspaces)
            {
                Workspaces.BuildZip(ctx, ws);
            }
            foreach (BasicRec b in ctx.Data.basicResources)
            {
                var entries = b.entries.Select(e => new KeyValuePair<string, byte[]>(e.path, Encoding.UTF8.GetBytes(e.content)));
                b.fileId = ctx.AddFile(b.softwareversionCode + "_basic.zip", Zip.Build(entries)).fileId;
                b.entries = null;
            }
        }
    }

    /// <summary>
    /// 不压缩（stored）的 ZIP 写出与 CRC32
    /// </summary>
    internal static class Zip
    {
        private static uint[] _table;

        public static long Crc32(byte[] data)
        {
            if (_table == null)
            {
                uint[] table = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint c = i;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    }
                    table[i] = c;
                }
                _table = table;
            }
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc = _table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return ~crc;
        }

        public static byte[] Build(IEnumerable<KeyValuePair<string, byte[]>> entries)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            MemoryStream central = new MemoryStream();
            BinaryWriter c = new BinaryWriter(central);
            int count = 0;
            foreach (var e in entries)
            {
                byte[] name = Encoding.UTF8.GetBytes(e.Key);
                uint crc = (uint)Crc32(e.Value);
                uint offset = (uint)ms.Position;
                // 本地文件头：版本 20，标志 0x0800（UTF-8 文件名），不压缩，时间 1980-01-01
                w.Write(0x04034b50u); w.Write((ushort)20); w.Write((ushort)0x0800); w.Write((ushort)0);
                w.Write((ushort)0); w.Write((ushort)0x21); w.Write(crc); w.Write(e.Value.Length); w.Write(e.Value.Length);
                w.Write((ushort)name.Length); w.Write((ushort)0); w.Write(name); w.Write(e.Value);
                c.Write(0x02014b50u); c.Write((ushort)20); c.Write((ushort)20); c.Write((ushort)0x0800); c.Write((ushort)0);
                c.Write((ushort)0); c.Write((ushort)0x21); c.Write(crc); c.Write(e.Value.Length); c.Write(e.Value.Length);
                c.Write((ushort)name.Length); c.Write((ushort)0); c.Write((ushort)0); c.Write((ushort)0); c.Write((ushort)0);
                c.Write(0u); c.Write(offset); c.Write(name);
                count++;
            }
            uint centralOffset = (uint)ms.Position;
            w.Write(central.ToArray());
            w.Write(0x06054b50u); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)count); w.Write((ushort)count);
            w.Write((uint)central.Length); w.Write(centralOffset); w.Write((ushort)0);
            w.Flush();
            return ms.ToArray();
        }
    }
}
