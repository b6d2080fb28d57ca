/*
 * Drives one dialog that either publishes or restores a document, chosen by isPublish at
 * construction. In publish mode the constructor loads the purpose list from the dictionary service
 * and preselects its first entry. When Program.IsAECOsimBuildingDesigner is true and the system
 * config enables BIM file publishing, it also loads two identify-code lists and raises
 * ToAddHeight. The PublishPurpose and NoticeNum setters keep BtnEnable and NumRequired in step: a
 * SolicitOpinions purpose requires a non-empty notice number. The action command asks for
 * confirmation before it sets DialogResult to true.
 */
using NorreNex.ViewModel.Model;
using System.Collections.ObjectModel;
using System.Windows;
using NorreNex.ViewModel.Common;

namespace NorreNex.ViewModel.Publish
{
    internal class PublishViewModel : ViewModel.Base.BaseViewModel
    {
        #region 私有变量
        /// <summary>
        /// Fixed at construction. The constructor and the PublishPurpose and NoticeNum setters
        /// check it, so restore mode skips all purpose and notice rules.
        /// </summary>
        private bool _isPublish = false;
        private string _docName;
        /// <summary>
        /// Visibility of the extra BIM code fields. It starts collapsed, and the constructor shows
        /// it only in the BIM branch of publish mode.
        /// </summary>
        public Visibility _labVisib = Visibility.Collapsed;
        /// <summary>
        /// Hidden rather than Collapsed, so the required-notice marker keeps its layout space while
        /// it is not shown.
        /// </summary>
        private Visibility _numRequired = Visibility.Hidden;

        private PublishModel _default = new PublishModel();
        private DictionaryModel _publishPurpose;
        /// <summary>
        /// Starts true, so restore mode, whose constructor branch never sets it, has its action
        /// button enabled.
        /// </summary>
        private bool _btnEnable = true;
        public ObservableCollection<IdenfyTypeCodeModel> _jiZuCodes;
        public IdenfyTypeCodeModel _jiZuCode;
        public ObservableCollection<IdenfyTypeCodeModel> _jianZuWuCodes;
        public IdenfyTypeCodeModel _jianZuWuCode;
        public ObservableCollection<DictionaryModel> _publishPurposes;
        private bool _setDescribeFocus = true;
        private string _title;
        private string _btnText;
        #endregion
        #region 构造函数
        public PublishViewModel(string docName, string projectId = null,bool isPublish=false)
        {
            _docName = docName;
            _isPublish = isPublish;
            // The description starts as empty text rather than null, so the bound text box and
            // later reads get a string.
            _default.Describe = "";
            if (isPublish)
            {
                _btnText = "发布";
                _title = "发布 -" + docName;
                ObservableCollection<DictionaryModel> purposes = new ObservableCollection<DictionaryModel>();
                // On success the ref collection holds the purpose entries; on failure the purpose
                // list and the selection stay null.
                if (WebInterface.DictionaryController.QueryDicNameByDicCode(WebInterface.DictionaryController.DicCode.PublishPurpose, ref purposes))
                {
                    _publishPurposes = purposes;
                    // Assigns the field directly, so the PublishPurpose setter's enable logic does
                    // not run; the next lines set the same state by hand.
                    _publishPurpose = purposes[0];
                    // Example: if the first entry is SolicitOpinions, the notice marker shows and
                    // the button stays off, because NoticeNum starts null; typing a notice number
                    // then enables it.
                    if (_publishPurpose.DictionarydataValue == PurposeType.SolicitOpinions)
                    {
                        _numRequired = Visibility.Visible;
                    }
                    _btnEnable = purposes[0].DictionarydataValue == PurposeType.SolicitOpinions ? false : true;
                }
                else
                {
                    // Without a purpose list there is no valid choice, so the publish button
                    // starts disabled.
                    _btnEnable = false;
                }
                if (Program.IsAECOsimBuildingDesigner && XmlHelper.SysCfgXml.Instance().IsPublishBIMFile())
                {
                    // Sets ToAddHeight to 35 and shows the code fields; both happen only in this
                    // BIM branch.
                    this.ToAddHeight = 35;
                    _labVisib = Visibility.Visible;
                    //建筑物专业代码
                    ObservableCollection<IdenfyTypeCodeModel> jianZuWuCodes = new ObservableCollection<IdenfyTypeCodeModel>();
                    // Loads the M1201 code list for the given project, passing false through as
                    // the last argument; on success the first code is preselected.
                    if (WebInterface.ReferIdentifycodeController.GetIdentifyCodeList(WebInterface.ReferIdentifycodeController.SubsegmentCode.M1201,projectId, ref jianZuWuCodes, false))
                    {
                        _jianZuWuCodes = jianZuWuCodes;
                        _jianZuWuCode = jianZuWuCodes[0];
                    };
                    //基准文件坐标系模板
                    ObservableCollection<IdenfyTypeCodeModel> jiZuCodes = new ObservableCollection<IdenfyTypeCodeModel>();
                    // Same pattern for the M0300 list. If the call fails, JiZuCodes and JiZuCode
                    // stay null and the bound controls have nothing to show.
                    if (WebInterface.ReferIdentifycodeController.GetIdentifyCodeList(WebInterface.ReferIdentifycodeController.SubsegmentCode.M0300,projectId,ref jiZuCodes,false)) {
                        _jiZuCodes = jiZuCodes;
                        _jiZuCode = jiZuCodes[0];
                    }
                }
            }
            else
            {
                // Restore mode changes only the caption and title. No lists are loaded, and the
                // purpose stays null.
                _btnText = "还原";
                _title = "还原 -" + docName;
            }
        }

        #endregion

        #region 成员
        public Visibility NumRequired
        {
            get
            {
                return this._numRequired;
            }
            set
            {
                this._numRequired = value;
                this.RaisePropertyChanged("NumRequired");
            }
        }

        public DictionaryModel PublishPurpose
        {
            get
            {
                return this._publishPurpose;
            }
            set
            {
                this._publishPurpose = value;
                this.RaisePropertyChanged("PublishPurpose");
                // Purpose rules apply only in publish mode; in restore mode the value is only
                // stored and announced.
                if (_isPublish)
                {
                    if (value.DictionarydataValue == PurposeType.SolicitOpinions)
                    {
                        // With SolicitOpinions the button follows the current notice number: null
                        // or empty keeps it disabled, and any text enables it. NumRequired then
                        // shows the marker.
                        this.BtnEnable = string.IsNullOrEmpty(NoticeNum) ? false : true;
                        NumRequired = Visibility.Visible;
                    }
                    else
                    {
                        // Any other purpose makes the notice number optional, so the button is
                        // enabled and the marker hidden, whatever the notice holds.
                        this.BtnEnable = true;
                        NumRequired = Visibility.Hidden;
                    }
                }

            }
        }
        public string NoticeNum
        {
            get
            {
                return this._default.NoticeNum;
            }
            set
            {
                this._default.NoticeNum = value;
                this.RaisePropertyChanged("NoticeNum");
                if (_isPublish)
                {
                    // Checks the purpose selected at that moment, so the notice number only gates
                    // the button while that purpose is SolicitOpinions. Under any other purpose an
                    // empty notice still leaves the button enabled.
                    if (PublishPurpose.DictionarydataValue == PurposeType.SolicitOpinions)
                    {
                        this.BtnEnable = string.IsNullOrEmpty(value) ? false : true;
                    }
                    else
                    {
                        this.BtnEnable = true;
                    }
                }
            }
        }
        public string Describe
        {
            get
            {
                return this._default.Describe;
            }
            set
            {
                this._default.Describe = value;
                this.RaisePropertyChanged("Describe");
            }
        }

        public ObservableCollection<IdenfyTypeCodeModel> JiZuCodes
        {
            get
            {
                return _jiZuCodes;
            }
            set
            {
                _jiZuCodes = value;
                this.RaisePropertyChanged("JiZuCodes");
            }
        }
        public IdenfyTypeCodeModel JiZuCode
        {
            get
            {
                return _jiZuCode;
            }
            set
            {
                _jiZuCode = value;
                this.RaisePropertyChanged("JiZuCode");

            }
        }

        public ObservableCollection<IdenfyTypeCodeModel> JianZuWuCodes
        {
            get
            {
                return _jianZuWuCodes;
            }
            set
            {
                _jianZuWuCodes = value;
                this.RaisePropertyChanged("JianZuWuCodes");
            }
        }
        public IdenfyTypeCodeModel JianZuWuCode
        {
            get
            {
                return _jianZuWuCode;
            }
            set
            {
                _jianZuWuCode = value;
                this.RaisePropertyChanged("JianZuWuCode");

            }
        }
        public Visibility LabVisib
        {
            get
            {
                return _labVisib;
            }
            set
            {
                _labVisib = value;
                this.RaisePropertyChanged("LabVisib");
            }
        }
        public ObservableCollection<DictionaryModel> PublishPurposes
        {
            get
            {
                return this._publishPurposes;
            }
            set
            {
                this._publishPurposes = value;
                this.RaisePropertyChanged("PublishPurposes");
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                this.RaisePropertyChanged("Title");
            }
        }
        public string BtnText
        {
            get
            {
                return _btnText;
            }
            set
            {
                _btnText = value;
                this.RaisePropertyChanged("BtnText");
            }
        }
        public bool BtnEnable
        {
            get
            {
                return _btnEnable;
            }
            set
            {
                _btnEnable = value;
                this.RaisePropertyChanged("BtnEnable");
            }
        }
        public bool SetDescribeFocus
        {
            get
            {
                return _setDescribeFocus;
            }
            set
            {
                _setDescribeFocus = value;
                // Announces a change only when set to true; assigning false updates the field
                // without notifying bindings.
                if (_setDescribeFocus)
                {
                    this.RaisePropertyChanged("SetDescribeFocus");
                }
            }
        }

        #endregion

        #region 操作
        /// <summary>
        /// Backing store for the publish-or-restore command, built on first read of
        /// btnPublish_Click and reused.
        /// </summary>
        Common.BaseCommand publishClick { set; get; }
        /// <summary>
        /// 发布或还原
        /// </summary>
        public Common.BaseCommand btnPublish_Click
        {
            get
            {
                if (publishClick == null)
                {
                    publishClick = new Common.BaseCommand(o =>
                    {
                        // The question text follows the mode. Only OK sets DialogResult to true;
                        // Cancel in the message box does nothing, so the form stays open for
                        // edits.
                        if (MessageBox.Show(_isPublish ? SysMsg.IF_PUBLISH_DOCUMENT(_docName) :SysMsg.IF_RETURN_DOCUMENT(_docName) , SysMsg.TYPE_QUESTION, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            this.DialogResult = true;
                        }

                    });
                }

                return publishClick;
            }
        }
        Common.BaseCommand closeClick { set; get; }
        /// <summary>
        /// 取消
        /// </summary>
        public Common.BaseCommand btnCancel_Click
        {
            get
            {
                if (closeClick == null)
                {
                    closeClick = new Common.BaseCommand(o =>
                    {
                        // Cancel sets DialogResult to false without asking, in both modes.
                        this.DialogResult = false;
                    });
                }

                return closeClick;
            }
        }
        #endregion

    }
}
