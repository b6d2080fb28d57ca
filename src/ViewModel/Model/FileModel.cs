namespace NorreNex.ViewModel.Model
{
    /// <summary>
    /// Nullable size, CRC and time let a record exist before those values are known.
    /// </summary>
    public class FileModel
    {
        /// <summary>
        /// 文件ID（包含组名称）
        /// </summary>        
        public string FileId { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>        
        public string FileName { get; set; }

        /// <summary>
        /// 文件大小
        /// </summary>        
        public long? FileSize { get; set; }

        /// <summary>
        /// 原始文件全路径
        /// </summary>        
        public string FullPath { get; set; }

        /// <summary>
        /// 本地文件全路径
        /// </summary>        
        public string LocalFullPath { get; set; }

        /// <summary>
        /// Md5
        /// </summary>        
        public string Md5 { get; set; }

        /// <summary>
        /// 上传文件操作者IP
        /// </summary>        
        public string SourceIpAddr { get; set; }

        /// <summary>
        /// 文件 CRC32 校验值
        /// </summary>        
        public long? Crc32 { get; set; }

        /// <summary>
        /// 创建时间(文件的时间戳)
        /// </summary>        
        public long? CreateTime { get; set; }
    }
}
