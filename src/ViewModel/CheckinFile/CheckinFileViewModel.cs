/*
 * Drives the check-in dialog for the active document. The user enters a description and then
 * checks the document in, releases its file lock, or cancels. The description is stored in a
 * CheckinFileModel and sent with the check-in call. The CheckInType chosen at construction sets
 * the flag passed to DocumentController.CheckIn. Each command is created on first read and then
 * cached. The check-in and release commands set DialogResult only when their server call succeeds,
 * so a failed call leaves the dialog open.
 */
using System.Windows;
using NorreNex.ViewModel.Base;
using NorreNex.ViewModel.Common;
using NorreNex.ViewModel.Model;
using NorreNex;
using NorreNex.WebInterface;

namespace NorreNex.ViewModel.CheckinFile
{
    class CheckinFileViewModel : BaseViewModel
    {
        /// <summary>
        /// CheckIn passes true as the last argument of DocumentController.CheckIn, and
        /// CheckInNotUpdateStatus passes false.
        /// </summary>
        public enum CheckInType
        {
            CheckIn,
            CheckInNotUpdateStatus
        }

        #region 构造函数

        public CheckinFileViewModel(CheckInType checkInType)
        {
            this._checkInType = checkInType;
            // The description starts as an empty string rather than null before the view binds to
            // it.
            _default.DocDesc = "";
        }
        #endregion

        #region 属性

        private CheckInType _checkInType;

        CheckinFileModel _default = new CheckinFileModel();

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

        private bool _setDescribeFocus = true;
        /// <summary>
        /// Change notification is raised only when the value becomes true; setting it to false
        /// updates the field silently.
        /// </summary>
        public bool SetDescribeFocus
        {
            get { return _setDescribeFocus;}
            set {
                this._setDescribeFocus = value;
                if (this._setDescribeFocus)
                {
                    RaisePropertyChanged("SetDescribeFocus");
                }
            }
        }


        private bool _canClose;

        public bool CanClose
        {
            get { return _canClose; }
            set
            {
                _canClose = value;
                RaisePropertyChanged("CanClose");
            }
        }

        private bool _isRetain;

        public bool IsRetain
        {
            get { return _isRetain; }
            set
            {
                _isRetain = value;
                RaisePropertyChanged("IsRetain");
            }
        }

        private bool _btnCancelEnab = true;
        public bool CancelEnab
        {
            get { return this._btnCancelEnab; }
            set {
                this._btnCancelEnab = value;
                RaisePropertyChanged("CancelEnab");
            }
        }
        #endregion

        #region Command

        BaseCommand checkinClick;

        public BaseCommand btnCheckin_Click
        {
            get
            {
                if (checkinClick == null)
                {
                    checkinClick = new BaseCommand(o =>
                    {
                        // The dialog is hidden while the permission check and check-in run, and
                        // shown again below if either of them fails.
                        IsVisible = false;

                        bool isSuccess = false;

                        // The permission is checked against the document's OrigId, while the
                        // check-in uses its DocumentId. Because of the short-circuit &&, CheckIn
                        // is never called when the user lacks Modify rights.
                        if (AuthorityController.CheckLoginUserDocumentAuth(CurrDocument.ActiveDoc.OrigId, Authority.Modify)
                            && DocumentController.CheckIn(CurrDocument.ActiveDoc.DocumentId, DocDesc,(_checkInType == CheckInType.CheckIn)))
                        {
                            isSuccess = true;
                            DialogResult = true;
                        }


                        if (!isSuccess)
                        {
                            IsVisible = true;
                        }
                    });
                }

                return checkinClick;
            }
        }

        BaseCommand freeClick;

        public BaseCommand btnFree_Click
        {
            get
            {
                if (freeClick == null)
                {
                    freeClick = new BaseCommand(o =>
                    {
                        // The dialog closes with a true result only when the lock is released. On
                        // failure it stays open and, unlike check-in, is never hidden.
                        if (DocumentController.FreeFileLock(CurrDocument.ActiveDoc.DocumentId))
                        {
                            DialogResult = true;
                        }
                        
                    });
                }

                return freeClick;
            }
        }


        BaseCommand closeClick;

        public BaseCommand btnCancel_Click
        {
            get
            {
                if (closeClick == null)
                {
                    closeClick = new BaseCommand(o =>
                    {
                        // Cancelling closes the dialog with a false result and makes no server
                        // call.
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
