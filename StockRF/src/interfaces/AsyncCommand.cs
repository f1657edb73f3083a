/*
 * Adapts Task-returning delegates to ICommand. CanExecute calls the optional predicate and treats
 * a missing one as true. Execute starts the task and hands it to FireAndForgetSafeAsync with the
 * optional error handler, then returns at once. The generic form casts the command parameter to T,
 * so a parameter of another type throws InvalidCastException.
 */
using System;
using System.Threading.Tasks;
using com.jallarel.dotnet.stocksrf.utils;

namespace com.jallarel.dotnet.stocksrf.interfaces
{
    /// <summary>
    /// Runs the task without blocking the caller; exceptions go to the error handler.
    /// </summary>
    public class AsyncCommand : IAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;
        private readonly IErrorHandler _errorHandler;

        public event EventHandler CanExecuteChanged;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null, IErrorHandler errorHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

        /// <summary>
        /// A delegate that throws before returning its Task sends that exception out of Execute
        /// itself, not to the error handler.
        /// </summary>
        public void Execute(object parameter) => _execute().FireAndForgetSafeAsync(_errorHandler);
    }

    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;
        private readonly IErrorHandler _errorHandler;

        public event EventHandler CanExecuteChanged;

        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, IErrorHandler errorHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        /// <summary>
        /// With a value-type T, a null parameter throws NullReferenceException during unboxing.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke((T)parameter) ?? true;

        public void Execute(object parameter) => _execute((T)parameter).FireAndForgetSafeAsync(_errorHandler);
    }
}
