using NorreNex.ViewModel.Common;
using PimsWebReference.ServiceXml;
using System.Windows;

namespace NorreNex.ViewModel.Model
{
    /// <summary>
    /// 文档对象基类
    /// </summary>
    public class DocModel : NotificationObject
    {
        /// <summary>
        /// 文档状态【0：未发布；1：已发布；2：作废】
        /// </summary>
        public StatusIndex DocStatus { get; set; }

        public ImageIndex DocImage { get; set; }

        /// <summary>
        /// 文档名称
        /// </summary>
        public string DocName { get; set; }

        /// <summary>
        /// 主文档显示名称
        /// </summary>
        public string DisplayDocName { get; set; }

        /// <summary>
        /// 文档备注
        /// </summary>
        public string DocDesc { get; set; }

        /// <summary>
        /// 文件名称
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 文件ID
        /// </summary>
        public string FileId { get; set; }

        /// <summary>
        /// 文件夹索引
        /// </summary>
        public int? FolderIndex { get; set; }

        /// <summary>
        /// 发布人姓名
        /// </summary>
        public string PublishUserName { get; set; }

        /// <summary>
        /// 发布时间
        /// </summary>
        public string PublishTime { get; set; }

        /// <summary>
        /// 所在文件夹ID
        /// </summary>
        public string FolderId { get; set; }

        /// <summary>
        /// 文档ID
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// 签出用户ID
        /// </summary>
        public string CheckoutUserId { get; set; }

        /// <summary>
        ///  签出用户姓名
        /// </summary>
        public string CheckoutUserName { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 文档编码
        /// </summary>
        public string PimsDocCode { get; set; }

        /// <summary>
        /// 版本说明
        /// </summary>
        public string VersionDesc { get; set; }

        /// <summary>
        /// 版本次序
        /// </summary>
        public long? VersionSeq { get; set; }

        /// <summary>
        /// 创建人Id
        /// </summary>
        public string CreateUserId { get; set; }

        /// <summary>
        /// 创建人用户名
        /// </summary>
        public string CreateUserName { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { get; set; }

        /// <summary>
        /// 修改人ID
        /// </summary>
        public string ModifyUserId { get; set; }

        /// <summary>
        /// 排列顺序
        /// </summary>
        public int Ordinal { get; set; }

        /// <summary>
        /// 是否有发布版本
        /// </summary>
        public bool HavePublished { get; set; }

        /// <summary>
        /// 是否有发布版本
        /// </summary>
        public string PublishedString { get; set; }

        /// <summary>
        /// 是否签出过并有更新
        /// </summary>
        public bool HaveUpdate { get; set; }

        /// <summary>
        /// 最后修改时间
        /// </summary>
        public string ModifyTime { get; set; }

        /// <summary>
        /// 文档签出时间
        /// </summary>
        public string CheckoutTime { get; set; }

        /// <summary>
        /// 文档锁定人
        /// </summary>
        public string LockUserId { get; set; }

        /// <summary>
        /// 文档锁定时间
        /// </summary>
        public string LockTime { get; set; }

        /// <summary>
        /// 所属专业代码
        /// </summary>
        public string ModelVolumeCode { get; set; }

        public PimsXmlModel PimsDgnInfo { get; set; }

        /// <summary>
        /// Permissions for revise are checked against this id rather than DocumentId.
        /// </summary>
        public string OrigId { get; set; }

        public string Tooltip { get; set; }

        public string ProjectCode { get; set; }

        private bool _isSelected;

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;

                RaisePropertyChanged("IsSelected");
            }
        }
        private bool _isChecked;

        /// <summary>
        /// 是否复选中
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; RaisePropertyChanged("IsChecked"); }
        }

        /// <summary>
        /// The check box is Collapsed by default, so it takes no space until shown.
        /// </summary>
        private Visibility _showCheckBox = Visibility.Collapsed;

        public Visibility ShowCheckBox
        {
            get { return _showCheckBox; }
            set
            { _showCheckBox = value; RaisePropertyChanged("ShowCheckBox"); }
        }

        private bool _highlight;
        public bool Highlight
        {
            get { return _highlight; }
            set
            {
                _highlight = value; RaisePropertyChanged("Highlight");
            }
        }

        private bool _currDocHLight;
        /// <summary>
        /// 当前活动文档状态栏高亮
        /// </summary>
        public bool CurrDocHLight
        {
            get { return _currDocHLight; }
            set
            {
                _currDocHLight = value;
                RaisePropertyChanged("CurrDocHLight");
            }
        }

        /// <summary>
        /// Always initialised in the constructor, so File is non-null unless a caller assigns null.
        /// </summary>
        private FileModel _file { get; set; }

        /// <summary>
        /// 文件名称
        /// </summary>
        public FileModel File
        {
            get { return _file; }
            set
            {
                _file = value;

                RaisePropertyChanged("File");
            }
        }

        /// <summary>
        /// 专业代码
        /// </summary>
        public string SpecialtyCode { get; set; }

        /// <summary>
        /// 父节点
        /// </summary>
        public ProFolTreeModel ParentFolder { get; set; }

        public string ProjectId { get; set; }

        public int? RefWay { get; set; }

        public long? PfileSize { get; set; }

        public string PfileHashcode { get; set; }

        public string PfileName { get; set; }

        public string PfileId { get; set; }

        public DocModel()
        {
            File = new FileModel();
        }
    }

    /// <summary>
    /// 文档明细对象
    /// </summary>
    public class DocdetailModel : NotificationObject
    {
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { get; set; }

        /// <summary>
        /// 创建人Id
        /// </summary>
        public string CreateUserId { get; set; }

        /// <summary>
        /// 发布备注
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 文档Id
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// 文档明细Id
        /// </summary>
        public string DocumentdetailId { get; set; }

        /// <summary>
        /// 文件Id
        /// </summary>
        public string FileId { get; set; }

        /// <summary>
        /// 文件名称
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 排列顺序
        /// </summary>
        public int Ordinal { get; set; }

        /// <summary>
        /// 文档名称
        /// </summary>
        public string DocName { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        public int? VersionSeq { get; set; }

        /// <summary>
        /// 最初Id
        /// </summary>
        public string OrigId { get; set; }

        /// <summary>
        /// 发布备注
        /// </summary>
        public string PublishDesc { get; set; }

        /// <summary>
        /// 发布时间
        /// </summary>
        public string PublishTime { get; set; }

        /// <summary>
        /// 发布人Id
        /// </summary>
        public string PublishUserId { get; set; }

        /// <summary>
        /// 发布目的
        /// </summary>
        public string PublishPurpose { get; set; }

        /// <summary>
        /// 发布目的名称
        /// </summary>
        public string PublishPurposeName { get; set; }

        /// <summary>
        /// 变更通知书编号
        /// </summary>
        public string NotificationNumber { get; set; }
    }
}
