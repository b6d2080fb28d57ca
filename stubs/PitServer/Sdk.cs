// Replacement for the document server's client SDK (PitServer.SDK): connection info, the SDK
// exception, constants and the small utilities the add-in calls; plus the namespaces it imports
// without using anything from them.
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace PitServer.SDK.Configuation
{
    /// <summary>
    /// 服务地址与令牌
    /// </summary>
    public class ApiInfo
    {
        public ApiInfo(string url, string token)
        {
            Url = url;
            Token = token;
        }

        internal string Url { get; }

        internal string Token { get; }
    }
}

namespace PitServer.SDK.Exceptions
{
    /// <summary>
    /// 服务端拒绝或失败时抛出，Message 可直接显示
    /// </summary>
    public class PitServerSDKException : Exception
    {
        public PitServerSDKException(string message) : base(message)
        {
        }

        public PitServerSDKException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

namespace PitServer.SDK.Constants
{
    public static class SDKConstants
    {
        /// <summary>
        /// 分块上传/下载的块大小（字节）
        /// </summary>
        public const int PUT_THRESHOLD = 2 * 1024 * 1024;
    }
}

namespace PitServer.SDK.Utils
{
    public static class MD5Util
    {
        /// <summary>
        /// 文件内容的 MD5（32 位小写）；文件不存在或不可读时返回空串
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    return Hex(md5.ComputeHash(fs));
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string MD5(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
            }
        }

        internal static string Hex(byte[] hash)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }

    public static class JsonUtils
    {
        public static string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 空串或无法解析时返回 default(T)
        /// </summary>
        public static T DeserializeJsonToObject<T>(string json)
        {
            try
            {
                return string.IsNullOrWhiteSpace(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                return default(T);
            }
        }
    }

    public static class StringUtils
    {
        /// <summary>
        /// 服务端字符串转码；进程内存储的字符串已是正确编码，原样返回
        /// </summary>
        public static string UTF8String(string text)
        {
            return text;
        }
    }

    public static class VersionInfoUtils
    {
        public static string DefaultUserAgent
        {
            get { return "PitServer-SDK-NorreNex/1.0"; }
        }
    }
}

namespace PitServer.SDK.SysConfig
{
    /// <summary>
    /// 仅为被引用的命名空间占位
    /// </summary>
    public static class SysConfigPlaceholder
    {
    }
}

namespace PitServer.SDK.Enum
{
    /// <summary>
    /// 仅为被引用的命名空间占位
    /// </summary>
    public static class EnumPlaceholder
    {
    }
}
