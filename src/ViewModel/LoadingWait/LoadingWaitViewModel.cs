/*
 * Holds the bindable text, width, tip and image for a loading-wait window. Each setter raises a
 * change notification, so the window updates while work runs. The constructor preselects the
 * LoadingWait image, and LoadingImg may later be set to null because it is nullable.
 */
using NorreNex.ViewModel.Common;

namespace NorreNex.ViewModel.LoadingWait
{
    class LoadingWaitViewModel : NotificationObject
    {
        public LoadingWaitViewModel()
        {
            // Assigns the field directly, so no notification is raised during construction.
            _loadingImg = ImageIndex.LoadingWait;
        }
        /// <summary>
        /// 窗体文字
        /// </summary>
        private string _text;
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }

        /// <summary>
        /// 窗体宽度
        /// </summary>
        private double _winWidth;
        public double WinWidth
        {
            get
            {
                return _winWidth;
            }
            set
            {
                _winWidth = value;
                RaisePropertyChanged("WinWidth");
            }
        }

        /// <summary>
        /// 提示文字
        /// </summary>
        private string _tip;
        public string Tip
        {
            get
            {
                return _tip;
            }
            set
            {
                _tip = value;
                RaisePropertyChanged("Tip");
            }
        }


        /// <summary>
        /// 加载图片
        /// </summary>
        private ImageIndex? _loadingImg;
        public ImageIndex? LoadingImg
        {
            get
            {
                return _loadingImg;
            }
            set
            {
                _loadingImg = value;
                RaisePropertyChanged("LoadingImg");
            }
        }
    }
}
