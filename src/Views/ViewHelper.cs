/*
 * Adds three attached properties for WPF views. Event and Command turn a routed event on an
 * element into a command call: OnEventChanged moves the handler from the old event to the new one.
 * OnEvent then builds the parameter from dropped file paths or the source element's DataContext
 * and runs the command only if CanExecute allows. SelectOnRightClick selects the TreeViewItem or
 * DataGridRow under the mouse on right-button-down. Focused focuses an element once its bound
 * value turns true, waiting for Loaded if the element is not yet loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace NorreNex.Views
{
    /// <summary>
    /// 视图附加属性：路由事件触发时执行绑定的命令；右键先选中项；按视图模型的标志设置焦点
    /// </summary>
    public static class ViewHelper
    {
        #region 事件命令

        /// <summary>
        /// 触发命令的路由事件，如 {x:Static FrameworkElement.LoadedEvent}
        /// </summary>
        public static readonly DependencyProperty EventProperty = DependencyProperty.RegisterAttached(
            "Event", typeof(RoutedEvent), typeof(ViewHelper), new PropertyMetadata(null, OnEventChanged));

        /// <summary>
        /// 事件触发时执行的命令
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(ViewHelper));

        public static RoutedEvent GetEvent(DependencyObject d)
        {
            return (RoutedEvent)d.GetValue(EventProperty);
        }

        public static void SetEvent(DependencyObject d, RoutedEvent value)
        {
            d.SetValue(EventProperty, value);
        }

        public static ICommand GetCommand(DependencyObject d)
        {
            return (ICommand)d.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject d, ICommand value)
        {
            d.SetValue(CommandProperty, value);
        }

        /// <summary>
        /// The cast means Event may only be set on a UIElement; on anything else it throws. Removal
        /// uses a new delegate to the same static method, which compares equal to the one added, so
        /// switching events leaves a single handler and setting null only detaches.
        /// </summary>
        private static void OnEventChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            if (e.OldValue != null)
            {
                element.RemoveHandler((RoutedEvent)e.OldValue, new RoutedEventHandler(OnEvent));
            }
            if (e.NewValue != null)
            {
                element.AddHandler((RoutedEvent)e.NewValue, new RoutedEventHandler(OnEvent));
            }
        }

        /// <summary>
        /// 命令参数：拖放时为拖入的文件路径（string[]），其他事件为触发元素的数据上下文（选中、双击或右键的那一项）
        /// </summary>
        private static void OnEvent(object sender, RoutedEventArgs e)
        {
            // Command is read from sender, the element holding the attached properties, not from
            // the original source.
            ICommand command = GetCommand((DependencyObject)sender);
            if (command == null)
            {
                return;
            }
            object parameter;
            // Any drag event passes the FileDrop data, which is null when no files are dragged.
            // Other events pass the DataContext of the element that raised them, or null when that
            // element is not a FrameworkElement, such as a Run inside text.
            DragEventArgs drag = e as DragEventArgs;
            if (drag != null)
            {
                parameter = drag.Data.GetData(DataFormats.FileDrop);
            }
            else
            {
                FrameworkElement source = e.OriginalSource as FrameworkElement;
                parameter = source == null ? null : source.DataContext;
            }
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        #endregion

        #region 右键选中

        /// <summary>
        /// 为 true 时，右键按下先选中该项（TreeViewItem、DataGridRow），菜单命令按选中项计算
        /// </summary>
        public static readonly DependencyProperty SelectOnRightClickProperty = DependencyProperty.RegisterAttached(
            "SelectOnRightClick", typeof(bool), typeof(ViewHelper), new PropertyMetadata(false, OnSelectOnRightClickChanged));

        public static bool GetSelectOnRightClick(DependencyObject d)
        {
            return (bool)d.GetValue(SelectOnRightClickProperty);
        }

        public static void SetSelectOnRightClick(DependencyObject d, bool value)
        {
            d.SetValue(SelectOnRightClickProperty, value);
        }

        private static void OnSelectOnRightClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            // Removing before adding keeps at most one handler however often true is set; removing
            // a handler that was never added does nothing.
            element.PreviewMouseRightButtonDown -= SelectItem;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseRightButtonDown += SelectItem;
            }
        }

        private static void SelectItem(object sender, MouseButtonEventArgs e)
        {
            // The event tunnels through the parent items first; only the item under the mouse is
            // selected. SetCurrentValue keeps the IsSelected binding of the item style.
            DependencyObject item = e.OriginalSource as Visual;
            // Walks up from the hit element to the nearest TreeViewItem or DataGridRow; item ends
            // null if there is none.
            while (item != null && !(item is TreeViewItem) && !(item is DataGridRow))
            {
                item = VisualTreeHelper.GetParent(item);
            }
            // Only the innermost container equals sender; e.Handled is not set, so the right-click
            // continues along its route.
            if (item == sender)
            {
                item.SetCurrentValue(Selector.IsSelectedProperty, true);
            }
        }

        #endregion

        #region 焦点

        /// <summary>
        /// 绑定的值变为 true 时该元素获得焦点（窗体未加载时在加载后获得）
        /// </summary>
        public static readonly DependencyProperty FocusedProperty = DependencyProperty.RegisterAttached(
            "Focused", typeof(bool), typeof(ViewHelper), new PropertyMetadata(false, OnFocusedChanged));

        public static bool GetFocused(DependencyObject d)
        {
            return (bool)d.GetValue(FocusedProperty);
        }

        public static void SetFocused(DependencyObject d, bool value)
        {
            d.SetValue(FocusedProperty, value);
        }

        private static void OnFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)d;
            // The callback only runs on a change, so the bound value must return to false before
            // another true can focus again.
            if (!(bool)e.NewValue)
            {
                return;
            }
            if (element.IsLoaded)
            {
                element.Focus();
            }
            else
            {
                // This handler is never removed: every later Loaded event focuses again, and each
                // true set while unloaded adds another handler.
                element.Loaded += (s, a) => element.Focus();
            }
        }

        #endregion
    }
}
