namespace NorreNex.ViewModel.Model
{
    /// <summary>
    /// Engineering identification code record. UpIdentifycodeCode holds the parent's code, linking
    /// entries into a hierarchy.
    /// </summary>
    public class IdenfyTypeCodeModel
    {
        /// <summary>
        /// 工程编码表Id
        /// </summary>
        public string IdentifycodeId { get; set; }

        /// <summary>
        /// 工程编码表编号
        /// </summary>
        public string IdentifycodeCode { get; set; }

        /// <summary>
        /// 工程编码表名称
        /// </summary>
        public string IdentifycodeName { get; set; }

        /// <summary>
        /// 上级工程编码表编码
        /// </summary>
        public string UpIdentifycodeCode { get; set; }

        /// <summary>
        /// 工程编码表类型
        /// </summary>
        public string IdentifycodeType { get; set; }

        /// <summary>
        /// 工程编码表描述
        /// </summary>
        public string IdentifycodeDesc { get; set; }

    }
}
