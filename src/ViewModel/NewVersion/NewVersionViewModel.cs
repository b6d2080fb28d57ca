/*
 * Dialog view model for adding a new version label to an existing document. It wraps the caller's
 * DocModel, takes a snapshot of its current Version, and binds NewVersion and VersionDesc;
 * VersionDesc writes straight into the wrapped model. A non-empty NewVersion enables the confirm
 * command. Confirm writes the label into the model, passes the model to
 * DocumentController.AddVersion and reports acceptance through DialogResult, while cancel reports
 * false.
 */
using NorreNex.ViewModel.Base;
using NorreNex.ViewModel.Common;
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;

namespace NorreNex.ViewModel.NewVersion
{
    internal class NewVersionViewModel : BaseViewModel
    {
        #region 构造函数
        /// <summary>
        /// The constructor replaces this initializer, so every property reads and writes the
        /// DocModel that was passed in.
        /// </summary>
        private DocModel _default = new DocModel();
        private string _newVersion;
        /// <summary>
        /// Snapshot of the label taken at construction; confirm uses it to restore Version when
        /// AddVersion fails.
        /// </summary>
        private string _currVersion;
        private bool _canSure;

        public NewVersionViewModel(DocModel docModel)
        {
            this._default = docModel;
            this._currVersion = docModel.Version;
        }
        #endregion


        #region 属性
        public string NewVersion
        {
            get
            {
                return this._newVersion;
            }
            set
            {
                this._newVersion = value;
                RaisePropertyChanged("NewVersion");
                // Only emptiness is checked: null or "" disables confirm, and any other text, even
                // a single space, enables it.
                if (string.IsNullOrEmpty(value))
                {
                    CanSure = false;
                }
                else
                {
                    CanSure = true;
                }
            }
        }

        public string VersionDesc
        {
            get
            {
                return this._default.VersionDesc;
            }
            set
            {
                this._default.VersionDesc = value;
                RaisePropertyChanged("VersionDesc");
            }
        }

        public string CurrVersion
        {
            get
            {
                return this._currVersion;
            }
            set
            {
                this._currVersion = value;
                RaisePropertyChanged("CurrVersion");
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
                // Equal values return early, so typing in NewVersion raises CanSure only when its
                // value actually flips.
                if (value == this._canSure)
                {
                    return;
                }
                this._canSure = value;
                RaisePropertyChanged("CanSure");
            }
        }
        #endregion

        #region 事件绑定
        private BaseCommand sureClick;
        public BaseCommand btnSure_Click
        {
            get
            {
                // The command is created on first read and cached, so later reads return the same
                // instance.
                if (this.sureClick == null)
                {
                    this.sureClick = new BaseCommand(delegate (object o)
                    {
                        // Version is written into the caller's DocModel before the call; when
                        // AddVersion fails, the current label is put back.
                        this._default.Version = this.NewVersion;
                        if (DocumentController.AddVersion(_default))
                        {
                            // On failure DialogResult is not set, and the model gets its previous
                            // label back.
                            DialogResult = true;
                        }
                        else
                        {
                            this._default.Version = this._currVersion;
                        }
                    });
                }
                return this.sureClick;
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
