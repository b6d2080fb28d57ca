namespace NorreNex.ViewModel.Model
{
    /// <summary>
    /// 参考模型信息
    /// </summary>
    public class RefModelInfo
    {

        /// <summary>
        /// 文件全路径
        /// </summary>
        public string FullFilePath { get; set; }

        /// <summary>
        /// 参考模型名称
        /// </summary>
        public string RefModelName { get; set; }

    }
}
