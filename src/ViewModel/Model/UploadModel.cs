namespace NorreNex.ViewModel.Model
{
    public class UploadModel
    {
        /// <summary>
        /// Nullable, so an unknown completion state stays distinct from false.
        /// </summary>
        public bool? Completed { get; set; }

        /// <summary>
        /// 服务器存储文件名（含组名称）
        /// </summary>
        public string FileId { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 文件全路径
        /// </summary>
        public string FullPath { get; set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// 本地文件全路径,对应api fileName
        /// </summary>
        public string LocalFullPath { get; set; }

        /// <summary>
        /// md5,计算的md5文件指纹
        /// </summary>
        public string Md5 { get; set; }

        /// <summary>
        /// map 其他属性,用于透传或索引key
        /// </summary>
        public object Map { get; set; }
    }
}
