/*
 * Shows the details of one document. The constructor fetches the document's current record from
 * the server by its DocumentId. On success, that record replaces the empty DocModel that every
 * property except DocStatus reads and writes. The status is kept apart as a display text derived
 * from the record's raw status value. If the fetch fails, every property reads from the empty
 * DocModel and DocStatus stays null. The only command closes the dialog with a false result.
 */
using NorreNex.ViewModel.Base;
using NorreNex.ViewModel.Common;
using NorreNex.ViewModel.Model;
using NorreNex;
using NorreNex.WebInterface;

namespace NorreNex.ViewModel.DocumentInfo
{
    class DocumentInfoViewModel : BaseViewModel
    {
        /// <summary>
        /// This starts as an empty DocModel so the properties have something to read when the
        /// lookup fails. A successful lookup replaces it as a whole.
        /// </summary>
        private DocModel _default = new DocModel();

        /// <summary>
        /// This is kept outside _default because it holds the description looked up from the
        /// status, not the raw DocStatus value of the record.
        /// </summary>
        private string _docStatus;

        #region 构造函数

        public DocumentInfoViewModel(DocModel docModel)
        {
            DocModel model = new DocModel();
            // Only the DocumentId of the passed model is used; none of its other fields are shown.
            // The fetched record is written into the local model by ref.
            if (DocumentController.GetDocInfo(docModel.DocumentId, null, ref model))
            {
                _default = model;
                // The raw status value is turned into display text through
                // SysUtils.GetDescriptionByName. This runs only after a successful fetch.
                _docStatus = SysUtils.GetDescriptionByName(model.DocStatus);

            }
        }
        #endregion

        #region 属性

        /// <summary>
        /// 文档名称
        /// </summary>
        public string DocName
        {
            get
            {
                return _default.DocName;
            }
            set
            {
                _default.DocName = value;
                RaisePropertyChanged("DocName");
            }
        }

        /// <summary>
        /// 文档文件名
        /// </summary>
        public string FileName
        {
            get
            {
                return _default.FileName;
            }
            set
            {
                _default.FileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        /// <summary>
        /// 文档版本
        /// </summary>
        public string Version
        {
            get
            {
                return _default.Version;
            }
            set
            {
                _default.Version = value;
                RaisePropertyChanged("Version");
            }
        }

        /// <summary>
        /// 文档状态
        /// </summary>
        public string DocStatus
        {
            // This reads and writes _docStatus, so setting it changes the displayed text but
            // leaves _default.DocStatus as fetched.
            get
            {
                return _docStatus;
            }
            set
            {
                _docStatus = value;
                RaisePropertyChanged("DocStatus");
            }
        }

        /// <summary>
        /// 创建者
        /// </summary>
        public string CreateUserName
        {
            get
            {
                return _default.CreateUserName;
            }
            set
            {
                _default.CreateUserName = value;
                RaisePropertyChanged("CreateUserName");
            }
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime
        {
            get
            {
                return _default.CreateTime;
            }
            set
            {
                _default.CreateTime = value;
                RaisePropertyChanged("CreateTime");
            }
        }

        /// <summary>
        /// 最后修改者
        /// </summary>
        public string ModifyUserName
        {
            // The getter and setter both use the model's ModifyUserId field, so this property
            // shows whatever that field holds.
            get
            {
                return _default.ModifyUserId;
            }
            set
            {
                _default.ModifyUserId = value;
                RaisePropertyChanged("ModifyUserName");
            }
        }

        /// <summary>
        /// 最后修改时间
        /// </summary>
        public string ModifyTime
        {
            get
            {
                return _default.ModifyTime;
            }
            set
            {
                _default.ModifyTime = value;
                RaisePropertyChanged("ModifyTime");
            }
        }

        /// <summary>
        /// CheckOut者
        /// </summary>
        public string CheckoutUserName
        {
            get
            {
                return _default.CheckoutUserName;
            }
            set
            {
                _default.CheckoutUserName = value;
                RaisePropertyChanged("CheckoutUserName");
            }
        }

        /// <summary>
        /// CheckOut时间
        /// </summary>
        public string CheckoutTime
        {
            get
            {
                return _default.CheckoutTime;
            }
            set
            {
                _default.CheckoutTime = value;
                RaisePropertyChanged("CheckoutTime");
            }
        }

        /// <summary>
        /// 锁定者
        /// </summary>
        public string LockUserName
        {
            // The getter and setter both use the model's LockUserId field, so this property shows
            // whatever that field holds.
            get
            {
                return _default.LockUserId;
            }
            set
            {
                _default.LockUserId = value;
                RaisePropertyChanged("LockUserName");
            }
        }

        /// <summary>
        /// 锁定时间
        /// </summary>
        public string LockTime
        {
            get
            {
                return _default.LockTime;
            }
            set
            {
                _default.LockTime = value;
                RaisePropertyChanged("LockTime");
            }
        }

        /// <summary>
        /// 文档描述
        /// </summary>
        public string DocDesc
        {
            get
            {
                return _default.DocDesc;
            }
            set
            {
                _default.DocDesc = value;
                RaisePropertyChanged("DocDesc");
            }
        }

        /// <summary>
        /// 版本描述
        /// </summary>
        public string VersionDesc
        {
            get
            {
                return _default.VersionDesc;
            }
            set
            {
                _default.VersionDesc = value;
                RaisePropertyChanged("VersionDesc");
            }
        }

        /// <summary>
        /// 发布者
        /// </summary>
        public string PublishUserName
        {
            get
            {
                return _default.PublishUserName;
            }
            set
            {
                _default.PublishUserName = value;
                RaisePropertyChanged("PublishUserName");
            }
        }

        /// <summary>
        /// 发布时间
        /// </summary>
        public string PublishTime
        {
            get
            {
                return _default.PublishTime;
            }
            set
            {
                _default.PublishTime = value;
                RaisePropertyChanged("PublishTime");
            }
        }
        #endregion

        #region Command

        BaseCommand closeClick;

        public BaseCommand btnCancel_Click
        {
            get
            {
                if (closeClick == null)
                {
                    closeClick = new BaseCommand(o =>
                    {
                        // Closing sets DialogResult to false; nothing fetched is written back.
                        DialogResult = false;
                    }
                    );
                }

                return closeClick;
            }
        }



        #endregion
    }
}
