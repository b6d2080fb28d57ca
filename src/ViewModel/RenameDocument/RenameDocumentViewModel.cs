/*
 * Dialog view model for renaming a document or replacing its design file. It wraps the caller's
 * DocModel: editing DocName also sets FileName through AppandDgnExt and toggles confirm, and
 * DocDesc writes straight through. The file picker stores a chosen .Dgn path in ReplaceFileName.
 * If a path was chosen, confirm calls DocumentController.ReplaceDoc with it; otherwise confirm
 * calls DocumentController.RenameDocument with the edited model. Either success reports
 * DialogResult true.
 */
using Bentley.Building.Api.DataManager.Element.BIM;
using Bentley.Building.DataGroupSystem.Elements;
using Microsoft.Win32;
using NorreNex.ViewModel.Base;
using NorreNex.ViewModel.Common;
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;

namespace NorreNex.ViewModel.RenameDocument
{
    internal class RenameDocumentViewModel : BaseViewModel
    {
        #region 构造函数
        /// <summary>
        /// The constructor replaces this initializer; DocName, DocDesc and FileName read and write
        /// the passed model.
        /// </summary>
        private DocModel _default = new DocModel();
        private string _replaceFileName;
        /// <summary>
        /// Starts true, so confirm is enabled before the name is edited.
        /// </summary>
        private bool _canSure = true;

        public RenameDocumentViewModel(DocModel docModel)
        {
            this._default = docModel;
        }
        #endregion


        #region 属性
        public string DocName
        {
            get
            {
                return this._default.DocName;
            }
            set
            {
                this._default.DocName = value;
                RaisePropertyChanged("DocName");
                // An emptied name sets FileName to that same empty value and disables confirm. Any
                // other name sets FileName to the name passed through AppandDgnExt and enables
                // confirm, so FileName follows each DocName edit.
                if (string.IsNullOrEmpty(value))
                {
                    FileName = value;
                    CanSure = false;
                }
                else
                {
                    FileName = value.AppandDgnExt();
                    CanSure = true;
                }
            }
        }

        public string DocDesc
        {
            get
            {
                return this._default.DocDesc;
            }
            set
            {
                this._default.DocDesc = value;
                RaisePropertyChanged("DocDesc");
            }
        }

        public string FileName
        {
            get
            {
                return this._default.FileName;
            }
            set
            {
                this._default.FileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        public bool CanSure
        {
            get
            {
                return this._canSure;
            }
            set
            {
                // Equal values return early, so each keystroke raises CanSure only when its value
                // flips.
                if (value == this._canSure)
                {
                    return;
                }
                this._canSure = value;
                RaisePropertyChanged("CanSure");
            }
        }

        public string ReplaceFileName
        {
            get
            {
                return this._replaceFileName;
            }
            set
            {
                this._replaceFileName = value;
                RaisePropertyChanged("ReplaceFileName");
            }
        }
 
        #endregion

        #region 事件绑定
        private BaseCommand sureClick;
        public BaseCommand btnSure_Click
        {
            get
            {
                if (this.sureClick == null)
                {
                    this.sureClick = new BaseCommand(delegate (object o)
                    {
                        // A null or empty ReplaceFileName means no file was chosen, so a plain
                        // rename is done; a chosen path switches to ReplaceDoc with the document
                        // id, folder id and current DocName.
                        if (string.IsNullOrEmpty(ReplaceFileName))
                        {
                            if(DocumentController.RenameDocument(_default))
                            {
                                // A failed call in either branch leaves DialogResult unset.
                                DialogResult = true;
                            }
                        }
                        else
                        {
                            if (DocumentController.ReplaceDoc(_default.DocumentId,_default.FolderId, _default.DocName, ReplaceFileName, true))
                            {
                                DialogResult = true;
                            }
                        }
                    });
                }
                return this.sureClick;
            }
        }

        private BaseCommand chooseClick;
        public BaseCommand btnChoose_Click
        {
            get
            {
                if (this.chooseClick == null)
                {
                    this.chooseClick = new BaseCommand(delegate (object o)
                    {
                        // The picker allows a single .Dgn file and restores the working directory
                        // afterwards.
                        OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                        dialog.Title = "选择文件";
                        dialog.Filter = "Dgn文件|*.Dgn";
                        dialog.FileName = string.Empty;
                        dialog.FilterIndex = 1;
                        dialog.Multiselect = false;
                        dialog.RestoreDirectory = true;
                        dialog.DefaultExt = "Dgn";
                        // Only a true result stores the path; cancelling keeps any earlier choice
                        // in ReplaceFileName.
                        if (dialog.ShowDialog() == true)
                        {
                            ReplaceFileName = dialog.FileName;
                        }
                    });
                }
                return this.chooseClick;
            }
        }

        private BaseCommand closeClick;
        public BaseCommand btnCancel_Click
        {
            get
            {
                if (this.closeClick == null)
                {
                    this.closeClick = new BaseCommand(delegate (object o)
                    {
                        DialogResult = false;
                    });
                }
                return this.closeClick;
            }
        }
        #endregion
    }
}
