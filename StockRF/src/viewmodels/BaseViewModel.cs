/*
 * Base view model that raises INotifyPropertyChanged notifications through SetProperty and tracks
 * an IsBusy flag that CanExecuteCommand reads. HandleError shows the exception message through
 * DialogMessageFactory and then clears IsBusy, which makes commands executable again after a
 * failure.
 */
using com.jallarel.dotnet.stocksrf.logs;
using com.jallarel.dotnet.stocksrf.utils;
using com.jallarel.dotnet.stocksrf.utils.factories;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.viewmodels
{
    public class BaseViewModel : INotifyPropertyChanged, IErrorHandler
    { 
        /// <summary>
        /// Static logger from NLog for the current class, shared by every instance and exposed
        /// privately through Log.
        /// </summary>
        private static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        private static NLog.Logger Log
        {
            get { return m_logger; }
        }

        public event PropertyChangedEventHandler PropertyChanged; 

        private ILogService _logger;

        public ILogService Logger
        {
            get { return _logger; }
        }

        protected bool m_IsBusy = false;
        public virtual bool IsBusy
        {
            get
            {
                return m_IsBusy;
            }
            set
            {
                SetProperty(ref m_IsBusy, value);
            }
        }

        protected virtual void OnPropertyChanged(string pPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's name, so IsBusy's setter
        /// raises PropertyChanged for "IsBusy"; the default comparer uses reference equality for
        /// reference types that do not override Equals.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Exit if the same value is being assigned again to avoid raising notifications.
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                // False tells the caller that nothing was stored and no notification was raised.
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public virtual void HandleError(Exception ex)
        {
            DialogMessageFactory.ShowError(ex.Message);
            // Cleared through the property rather than the field so that bindings are notified of
            // the change.
            IsBusy = false;
        }

        protected virtual bool CanExecuteCommand()
        {
            return m_IsBusy == false;
        }
    }
}
