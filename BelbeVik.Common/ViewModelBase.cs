using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BelbeVik.Common
{
    /// <summary>
    /// Enum to encapsulate a ViewModel's state
    /// </summary>
    public enum ViewModelState
    {
        Uninitialized,
        Initializing,
        Initialized,
        Loading,
        Loaded,
        Saving,
        Saved,
        Deleting,
        Deleted
    }

    /// <summary>
    /// Base class for all ViewModel classes in the application.
    /// It provides support for property change notifications 
    /// and tracks the ViewModel's state.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        private ViewModelState viewModelState;

        public ViewModelState ViewModelState
        {
            get { return viewModelState; }
            set
            {
                // Assigning the current state again raises nothing, so listeners see each
                // transition once.
                if (value != ViewModelState)
                {
                    viewModelState = value;
                    // The field is updated before either event fires, so handlers read the new
                    // state; PropertyChanged always fires before ViewModelStateChanged.
                    RaisePropertyChanged("ViewModelState");
                    RaiseViewModelStateChanged();
                }
            }
        }

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the ViewModelState of this object has a new value.
        /// </summary>
        public event EventHandler ViewModelStateChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises this object's ViewModelStateChanged event.
        /// </summary>
        private void RaiseViewModelStateChanged()
        {
            EventHandler handler = ViewModelStateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Does nothing here; derived view models override it to re-announce their bound values.
        /// </summary>
        public virtual void RefreshBindings()
        {
        }

    }
}
