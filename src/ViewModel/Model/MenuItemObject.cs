/*
 * Bindable node for a menu tree, holding display content, a command and child items for submenus.
 * Only IsEnabled and IsVisible raise change notifications, so they are the ones that can be
 * toggled after the menu is shown. Content, Command and IsSeparator are plain properties. New
 * items start enabled, not separators, and with an empty child collection.
 */
using NorreNex.ViewModel.Common;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace NorreNex.ViewModel.Model
{
    /// <summary>
    /// 菜单控制类
    /// </summary>
    class MenuItemObject : NotificationObject
    {
        /// <summary>
        /// 子项集合
        /// </summary>
        public ObservableCollection<MenuItemObject> ChildItems { get; set; }

        /// <summary>
        /// 点击命令
        /// </summary>
        public ICommand Command { get; set; }

        /// <summary>
        /// 显示内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 启用状态
        /// </summary>
        private bool _isEnabled { get; set; }

        /// <summary>
        /// 启用状态
        /// </summary>
        public bool IsEnabled
        {
            get { return this._isEnabled; }
            set
            {
                this._isEnabled = value;
                this.RaisePropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Never set in the constructor, so it starts at WPF Visibility's default, Visible.
        /// </summary>
        private System.Windows.Visibility _isVisible { get; set; }

        /// <summary>
        /// 可见状态
        /// </summary>
        public System.Windows.Visibility IsVisible
        {
            get { return this._isVisible; }
            set
            {
                this._isVisible = value;
                this.RaisePropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// 分隔符
        /// </summary>
        public bool IsSeparator { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public MenuItemObject()
        {
            IsSeparator = false;
            // Goes through the property, so a notification is raised; nothing is bound yet at this
            // point.
            IsEnabled = true;
            // A fresh empty collection, so submenus can be added without a null check.
            this.ChildItems = new ObservableCollection<MenuItemObject>();
        }
    }
}
