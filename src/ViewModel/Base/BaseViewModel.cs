/*
 * Holds the dialog state that WindowManager watches, plus a validity check done by reflection.
 * Every property change also raises a change for IsValid, so views bound to it read it again.
 * IsValid scans the public properties of the runtime type and fails on the first marked property
 * that is empty or null.
 */
using System.Reflection;
using NorreNex.ViewModel.Common;

namespace NorreNex.ViewModel.Base
{
    /// <summary>
    /// 对话框的视图模型基类,WindowManager 按 DialogResult、IsVisible、ToAddHeight 控制窗体
    /// </summary>
    public class BaseViewModel : NotificationObject
    {
        private bool? _dialogResult;
        private bool _isVisible = true;
        private int _toAddHeight;

        public BaseViewModel()
        {
            // Any change may change the checked properties, so the bound IsValid is refreshed too.
            PropertyChanged += (s, e) =>
            {
                // Skipping IsValid stops the handler from raising itself again without end.
                if (e.PropertyName != "IsValid")
                {
                    RaisePropertyChanged("IsValid");
                }
            };
        }

        /// <summary>
        /// 设置后关闭窗体
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                RaisePropertyChanged("DialogResult");
            }
        }

        /// <summary>
        /// 窗体是否显示
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                RaisePropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// 窗体增加的高度
        /// </summary>
        public int ToAddHeight
        {
            get { return _toAddHeight; }
            set
            {
                _toAddHeight = value;
                RaisePropertyChanged("ToAddHeight");
            }
        }

        /// <summary>
        /// 标记 NotEmptyCheck 的属性不为空,且标记 NeedSelectDocCheck 的属性已选中
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                foreach (PropertyInfo property in GetType().GetProperties())
                {
                    // Only string values count as filled: a marked property holding a non-string
                    // value becomes null through as, so it fails the check every time. For
                    // example, null or "" gives false.
                    if (property.IsDefined(typeof(NotEmptyCheckAttribute), true) && string.IsNullOrEmpty(property.GetValue(this) as string))
                    {
                        return false;
                    }
                    if (property.IsDefined(typeof(NeedSelectDocCheckAttribute), true) && property.GetValue(this) == null)
                    {
                        return false;
                    }
                }
                return true;
            }
            set
            {
                // The assigned value is ignored; setting IsValid only asks bindings to run the
                // getter again.
                RaisePropertyChanged("IsValid");
            }
        }
    }
}
