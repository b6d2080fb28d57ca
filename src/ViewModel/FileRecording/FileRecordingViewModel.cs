/*
 * Backs a dialog that lists past versions of one design document and lets the user restore one,
 * view one read-only, or reference one. The constructor picks one of three modes and loads the
 * matching records into the shared FileRecordingModel. It also sets the title, button text,
 * restore warning and reference-button visibility. Setting SelDocdetail recomputes CanClick and
 * CanSee. The restore command asks for a description, restores on the server, leaves the result in
 * SelDocModel, and sets IsAskOpen before closing through DialogResult.
 */
using System.Collections.ObjectModel;
using System.Windows;
using NorreNex.ViewModel.Common;
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;
using NorreNex.ViewModel.Base;
using NorreNex.ViewModel.Publish;
using NorreNex.Views;

namespace NorreNex.ViewModel.FileRecording
{
    /// <summary>
    /// Holds the record collection that the view model reads and replaces through its DocInfos
    /// property.
    /// </summary>
    class FileRecordingModel
    {
        /// <summary>
        /// 检入记录对象（模型属性扩展类用）
        /// </summary>
        public ObservableCollection<DocdetailModel> DocInfos { get; set; }

        public FileRecordingModel()
        {
            // Starts empty, so the list still has a collection when a query in the view model's
            // constructor fails.
            DocInfos = new ObservableCollection<DocdetailModel>();
        }
    }

    /// <summary>
    /// Each instance serves one document and one ViewType, both fixed at construction.
    /// </summary>
    class FileRecordingViewModel : DocumentOperation
    {
        /// <summary>
        /// Chooses which records are loaded and whether the action button restores a version or
        /// references it.
        /// </summary>
        public enum ViewType
        {
            PublishRecord,//发布记录
            CheckInRecord,  //检入记录
            HistroyRecord  //历史版本记录
        }

        /// <summary>
        /// Filled by the restore or reference command with the document the server returns. The
        /// caller reads it after the dialog closes with true.
        /// </summary>
        public DocModel SelDocModel;
        /// <summary>
        /// Set only on a successful restore. It is true when the restored document was not the
        /// active one, and false when the active document was cleared instead.
        /// </summary>
        public bool IsAskOpen;


        private readonly FileRecordingModel _default = new FileRecordingModel();
        private DocModel _docModel;
        private ViewType _flag;
        private string _title = "";
        private string _cannotReturn;


        public FileRecordingViewModel(DocModel docModel, ViewType flag)
        {
            _docModel = docModel;
            _flag = flag;

            var docInfos = new ObservableCollection<DocdetailModel>();

            // Check-in records come from DocumentdetailController by document id. Restoring is
            // refused for a document that is already published.
            if (flag == ViewType.CheckInRecord)
            {
                _title = "检入记录 - " + docModel.DocName;
                // The queried collection replaces the default only when the call returns true. A
                // failed call leaves the empty list in place.
                if (DocumentdetailController.QueryBydocumentId(docModel.DocumentId, ref docInfos))
                    _default.DocInfos = docInfos;
                BtnContent = "还原至此版本";
                // This message shows for published documents. The same status also keeps CanClick
                // false in the SelDocdetail setter.
                CannotReturn = docModel.DocStatus == StatusIndex.Published ? "* 该设计文档已经发布，不能还原！" : "";
                SeeRef = Visibility.Hidden;
            }
            else if (flag == ViewType.PublishRecord)
            {
                _title = "发布版本记录 - " + docModel.DocName;
                // Published versions and history records use the same call, with 1 here and 0 in
                // the history branch.
                if (DocumentController.DocVersionRecord(docModel.DocumentId, PublishStatus.Published, 1, ref docInfos))
                    _default.DocInfos = docInfos;
                BtnContent = "还原至此版本";
                CannotReturn = docModel.DocStatus == StatusIndex.Published ? "* 该设计文档已经发布，不能还原！" : "";
                SeeRef = Visibility.Visible;
            }

            else if (flag == ViewType.HistroyRecord)
            {
                // History mode never sets CannotReturn, so it stays null. Its button references a
                // version instead of restoring one.
                _title = "历史发布版本 - " + docModel.DocName;
                if (DocumentController.DocVersionRecord(docModel.DocumentId, PublishStatus.Published, 0, ref docInfos))
                    _default.DocInfos = docInfos;
                SeeRef = Visibility.Hidden;
                BtnContent = "参考此版本";
            }
        }

        /// <summary>
        /// 检入记录集合
        /// </summary>
        public ObservableCollection<DocdetailModel> DocInfos
        {
            get { return _default.DocInfos; }
            // Raises a notification so the list refreshes when the whole collection is replaced.
            // The constructor writes _default directly, before any binding, and raises nothing.
            set
            {
                _default.DocInfos = value;
                RaisePropertyChanged("DocInfos");
            }
        }

        /// <summary>
        /// 不能还原提示内容
        /// </summary>
        public string CannotReturn
        {
            get { return _cannotReturn; }
            set
            {
                _cannotReturn = value;
                RaisePropertyChanged("CannotReturn");
            }
        }

        /// <summary>
        /// 选中记录
        /// </summary>
        private DocdetailModel _selDocdetail;

        /// <summary>
        /// Setting this recomputes both button states. Example: in CheckInRecord mode with a
        /// Published document, selecting a row gives CanSee true and CanClick false. In
        /// HistroyRecord mode CanClick is true whatever the status. Clearing the selection disables
        /// both.
        /// </summary>
        public DocdetailModel SelDocdetail
        {
            get { return _selDocdetail; }
            set
            {
                _selDocdetail = value;
                RaisePropertyChanged("SelDocdetail");
                if (value != null)
                {
                    CanSee = true;
                    // History mode returns before the status check, so its button stays enabled
                    // even for published documents.
                    if (_flag == ViewType.HistroyRecord)
                    {
                        CanClick = true;
                        return;
                    }

                    CanClick = _docModel.DocStatus != StatusIndex.Published;
                }
                else
                {
                    CanClick = false;
                    CanSee = false;
                }
            }
        }

        /// <summary>
        /// 按钮是否可以点击
        /// </summary>
        private bool _canClick;
        public bool CanClick
        {
            get { return _canClick; }
            set
            {
                _canClick = value;
                RaisePropertyChanged("CanClick");
            }
        }

        /// <summary>
        /// 按钮以只读方式查看是否可以点击
        /// </summary>
        private bool _canSee;
        public bool CanSee
        {
            get { return _canSee; }
            set
            {
                _canSee = value;
                RaisePropertyChanged("CanSee");
            }
        }

        /// <summary>
        /// 按钮显示文字
        /// </summary>
        private string _btnContent;

        public string BtnContent
        {
            get { return _btnContent; }
            set
            {
                _btnContent = value;
                RaisePropertyChanged("BtnContent");
            }
        }

        private Visibility _seeRef;

        /// <summary>
        /// Visible only in PublishRecord mode and hidden in the other two.
        /// </summary>
        public Visibility SeeRef
        {
            get { return _seeRef; }
            set
            {
                _seeRef = value;
                RaisePropertyChanged("SeeRef");
            }
        }

        /// <summary>
        /// 窗体标题
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        private BaseCommand closeClick;

        public BaseCommand btnClose_Click
        {
            get
            {
                // Each command is created on first read and cached in its field, so the view
                // always gets the same instance.
                return closeClick ?? (closeClick = new BaseCommand(o =>
                {
                    // False reports that nothing was chosen, so the caller should not read
                    // SelDocModel.
                    DialogResult = false;   //窗体关闭
                }));
            }
        }

        private BaseCommand referClick;
        /// <summary>
        /// 参考文件
        /// </summary>
        public BaseCommand btnRefer_Click
        {
            get
            {
                return referClick ?? (referClick = new BaseCommand(o =>
                {
                    // The window is registered by name and then opened modally for the selected
                    // record's document id. A selection must exist when this runs.
                    WindowManager.Register<WinReferenceList>("WinReferenceList");//参考列表
                    WindowManager.ShowDialog("WinReferenceList", new ReferenceList.ReferenceListViewModel(SelDocdetail.DocumentId));
                }));
            }
        }

        private BaseCommand rdnlSeeClick;
        /// <summary>
        /// 以只读方式查看
        /// </summary>
        public BaseCommand btnRdnlSee_Click
        {
            get
            {
                return rdnlSeeClick ?? (rdnlSeeClick = new BaseCommand(o =>
                {
                    // Nothing happens unless the user confirms with OK.
                    if (MessageBox.Show("是否以只读方式查看该文档？", SysMsg.TYPE_QUESTION, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        // The dialog is hidden while the lookup and the read-only checkout run.
                        IsVisible = false;
                        var resultDoc = new DocModel();
                        // It closes only if both the lookup and the read-only checkout succeed; on
                        // failure it is shown again.
                        if (DocumentController.GetDocInfo(SelDocdetail.DocumentId, _docModel.ParentFolder,
                           ref resultDoc) && CheckOutFile(true, false, resultDoc))

                        {
                            DialogResult = true;   //窗体关闭
                        }
                        else
                        {
                            IsVisible = true;
                        }
                    }
                }));
            }
        }



        /// <summary>
        /// 还原至该版本
        /// </summary>
        private BaseCommand returnClick;
        public BaseCommand btnReturn_Click
        {
            get
            {
                return returnClick ?? (returnClick = new BaseCommand(o =>
                {
                    
                    // Each mode takes its own path. Check-in restores one detail record through
                    // DetailsRest. Publish restores by document id through DocRest. History only
                    // fetches document info for referencing.
                    switch (_flag)
                    {
                        case ViewType.CheckInRecord:
                            // WinReturn collects a restore description. Work continues only when
                            // that dialog returns true.
                            var publishModel = new PublishViewModel(_docModel.DocName, null, false);
                            WindowManager.Register<WinReturn>("WinReturn");
                            if (WindowManager.ShowDialog("WinReturn", publishModel) == true)
                            {
                                //客户端树主窗体当前文档是该还原文档 
                                if (CurrDocument.ActiveDoc != null && CurrDocument.ActiveDoc.OrigId == SelDocdetail.OrigId)
                                {
                                    // The selected record can have the same OrigId as the document
                                    // active in the main tree. Then a successful restore clears
                                    // the active document and sets IsAskOpen to false.
                                    SelDocModel = new DocModel();
                                    // Both the document id and the detail id are passed, so that
                                    // specific check-in is restored. On failure the dialog stays
                                    // open and nothing local changes.
                                    if (DocumentController.DetailsRest(SelDocdetail.DocumentId, SelDocdetail.DocumentdetailId, publishModel.Describe,
                                        _docModel.ParentFolder, ref SelDocModel))
                                    {
                                        CurrDocument.ActiveDoc = null;
                                        IsAskOpen = false;
                                        DialogResult = true;   //窗体关闭
                                    }
                                }
                                else
                                {
                                    // Another document is active, so after a successful restore
                                    // IsAskOpen becomes true.
                                    SelDocModel = new DocModel();
                                    if (DocumentController.DetailsRest(SelDocdetail.DocumentId, SelDocdetail.DocumentdetailId, publishModel.Describe,
                                        _docModel.ParentFolder, ref SelDocModel))
                                    {
                                        IsAskOpen = true;
                                        DialogResult = true;   //窗体关闭
                                    }
                                }
                            }
                            break;

                        case ViewType.PublishRecord:
                            // Same flow as the check-in case, but DocRest receives only the
                            // selected publish record's document id.
                            var returnModel = new PublishViewModel(_docModel.DocName, null, false);
                            WindowManager.Register<WinReturn>("WinReturn");
                            if (WindowManager.ShowDialog("WinReturn", returnModel) == true)
                            {
                                if (CurrDocument.ActiveDoc != null && CurrDocument.ActiveDoc.OrigId == SelDocdetail.OrigId)
                                {
                                    SelDocModel = new DocModel();
                                    if (DocumentController.DocRest(SelDocdetail.DocumentId, returnModel.Describe,
                                        _docModel.ParentFolder, ref SelDocModel))
                                    {
                                        CurrDocument.ActiveDoc = null;
                                        IsAskOpen = false;
                                        DialogResult = true;   //窗体关闭
                                    }
                                }
                                else
                                {
                                    SelDocModel = new DocModel();
                                    if (DocumentController.DocRest(SelDocdetail.DocumentId, returnModel.Describe,
                                        _docModel.ParentFolder, ref SelDocModel))
                                    {
                                        IsAskOpen = true;
                                        DialogResult = true;   //窗体关闭
                                    }
                                }
                            }
                            break;

                        case ViewType.HistroyRecord:
                            // Loads the selected version's document info, under the current parent
                            // folder, into SelDocModel. The dialog closes with true only if the
                            // lookup succeeds, and IsAskOpen is not changed.
                            SelDocModel = new DocModel();
                            if (DocumentController.GetDocInfo(SelDocdetail.DocumentId, _docModel.ParentFolder,
                                ref SelDocModel))
                            {
                                DialogResult = true;   //窗体关闭
                            }
                            break;
                    }
                }));
            }
        }
    }

}
