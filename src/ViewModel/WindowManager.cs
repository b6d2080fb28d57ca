/*
 * Creates WPF windows from types registered under string keys and ties them to BaseViewModel
 * state. CreateWindow applies IsVisible and ToAddHeight once, then forwards each later property
 * change to Apply on the window's dispatcher until the window closes. Apply maps DialogResult,
 * IsVisible and ToAddHeight onto the window. ShowDialog returns early when the view model already
 * holds a result, and ShowDockable keeps one open window per key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using NorreNex.ViewModel.Base;

namespace NorreNex.ViewModel
{
    /// <summary>
    /// 窗体管理:按键名注册窗体类型,以视图模型为数据上下文显示窗体
    /// </summary>
    public static class WindowManager
    {
        private static readonly Dictionary<string, Type> _windows = new Dictionary<string, Type>();
        /// <summary>
        /// Open dockable windows by key. An entry is removed when its window closes, so the next
        /// call builds a new window.
        /// </summary>
        private static readonly Dictionary<string, Window> _dockables = new Dictionary<string, Window>();
        /// <summary>
        /// Standard Win32 ShowWindow commands for hiding and showing a window.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// 注册窗体类型,重复注册覆盖原有的
        /// </summary>
        public static void Register<TWindow>(string key) where TWindow : Window, new()
        {
            _windows[key] = typeof(TWindow);
        }

        /// <summary>
        /// 模态显示
        /// </summary>
        /// <param name="forceShow">窗体置于最前</param>
        public static bool? ShowDialog(string key, object viewModel, string title = null, bool forceShow = false)
        {
            // A view model closed before the window is shown (e.g. a finished worker or an
            // automatic login) gives its result without showing the window.
            BaseViewModel vm = viewModel as BaseViewModel;
            if (vm != null && vm.DialogResult != null)
            {
                return vm.DialogResult;
            }
            Window win = CreateWindow(key, viewModel, title, true);
            // Assigned on every call, so forceShow false also clears a Topmost set by the window
            // type itself.
            win.Topmost = forceShow;
            // Closed while the window was being built, before its handler was attached.
            if (vm != null && vm.DialogResult != null)
            {
                return vm.DialogResult;
            }
            return win.ShowDialog();
        }

        /// <summary>
        /// 非模态显示
        /// </summary>
        public static void Show(string key, object viewModel)
        {
            CreateWindow(key, viewModel, null, false).Show();
        }

        /// <summary>
        /// 显示停靠窗体,已显示时只换数据上下文
        /// </summary>
        public static void ShowDockable(string key, object viewModel)
        {
            Window win;
            if (!_dockables.TryGetValue(key, out win))
            {
                win = CreateWindow(key, viewModel, null, false);
                _dockables[key] = win;
                win.Closed += (s, e) => _dockables.Remove(key);
            }
            win.DataContext = viewModel;
            win.Show();
        }

        private static Window CreateWindow(string key, object viewModel, string title, bool modal)
        {
            // A key that was never registered makes this lookup throw.
            Window win = (Window)Activator.CreateInstance(_windows[key]);
            win.DataContext = viewModel;
            if (title != null)
            {
                win.Title = title;
            }
            BaseViewModel vm = viewModel as BaseViewModel;
            if (vm != null)
            {
                win.Visibility = vm.IsVisible ? Visibility.Visible : Visibility.Hidden;
                win.Height += vm.ToAddHeight;
                PropertyChangedEventHandler handler = (s, e) =>
                    win.Dispatcher.BeginInvoke(new Action(() => Apply(win, vm, e.PropertyName, modal)));
                vm.PropertyChanged += handler;
                // Detaching on close stops a view model that outlives the window from updating it.
                win.Closed += (s, e) => vm.PropertyChanged -= handler;
            }
            return win;
        }

        private static void Apply(Window win, BaseViewModel vm, string propertyName, bool modal)
        {
            // A null result is ignored, so setting DialogResult back to null neither closes nor
            // reopens the window.
            if (propertyName == "DialogResult" && vm.DialogResult != null)
            {
                // Set from a worker thread before the window has been shown: close it once loaded.
                if (!win.IsLoaded)
                {
                    win.Loaded += (s, e) => Apply(win, vm, propertyName, modal);
                }
                else if (modal)
                {
                    // Setting the window's DialogResult ends its ShowDialog call, which returns
                    // this value to ShowDialog above.
                    win.DialogResult = vm.DialogResult;
                }
                else
                {
                    // WPF lets only a window shown through ShowDialog take a DialogResult, so this
                    // window is closed instead and the value is not passed on.
                    win.Close();
                }
            }
            else if (propertyName == "IsVisible")
            {
                // Hiding a modal window through WPF ends its ShowDialog: its handle is hidden instead.
                if (modal && win.IsLoaded)
                {
                    ShowWindow(new WindowInteropHelper(win).Handle, vm.IsVisible ? SW_SHOW : SW_HIDE);
                }
                else
                {
                    win.Visibility = vm.IsVisible ? Visibility.Visible : Visibility.Hidden;
                }
            }
            else if (propertyName == "ToAddHeight")
            {
                // The current value is added each time, not the difference: setting 50 and then 80
                // grows the window by 50 and then by 80, 130 in all.
                win.Height += vm.ToAddHeight;
            }
        }
    }
}
