/*
 * A base for models that report property changes through INotifyPropertyChanged. Subclasses pass a
 * property name, and nothing is raised when no handler is attached.
 */
using System.ComponentModel;

namespace BelbeVik.Common
{
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
