using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace BelbeVik.Common
{
    public class BelbeVikPage : PhoneApplicationPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Typed as object so any view model can be assigned; defaults to null.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel",
            typeof(object), typeof(BelbeVikPage), new PropertyMetadata(null, ViewModel_Changed));

        public event PropertyChangedEventHandler PropertyChanged;

        // CLR property
        public object ViewModel
        {
            get { return GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        static void ViewModel_Changed(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // detect the first time the instance is being set, and then add the binding!
            // this is to support when the WP OS creates the control
            var self = dependencyObject as BelbeVikPage;

            // The DataContext binding is added only when ViewModel goes from null to a value, so
            // later replacements flow through the existing binding.
            if (args.OldValue == null)
            {
                var binding = new Binding("ViewModel");
                // The page itself is the source, so DataContext tracks ViewModel.
                binding.Source = self;

                self.SetBinding(DataContextProperty, binding);
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Re-announces ViewModel on every navigation to the page, including returns from other
            // pages.
            RaisePropertyChanged("ViewModel");
        }

        /// <summary>
        /// Raises the property changed event for the specified property
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
