/*
 * Wraps delegates as an ICommand that passes the view's command parameter straight to them. With
 * no predicate, CanExecute returns true. Execute runs the action without consulting CanExecute,
 * and CanExecuteChanged is never raised in this class.
 */
using System;
using System.Windows.Input;

namespace NorreNex.ViewModel.Common
{
    /// <summary>
    /// 命令,执行时收到界面的命令参数
    /// </summary>
    public class BaseCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public BaseCommand(Action<object> execute) : this(execute, null)
        {
        }

        public BaseCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
