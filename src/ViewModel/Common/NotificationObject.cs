/*
 * Base class that lets bindings learn of property changes by name.
 */
using System.ComponentModel;

namespace NorreNex.ViewModel.Common
{
    /// <summary>
    /// 属性变更通知基类
    /// </summary>
    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 通知属性已变更
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            // Handlers run at once on the calling thread; with none attached, nothing happens.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
