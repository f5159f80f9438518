using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace UiLibrary
{
    /// <summary>
    /// User control whose plain properties can be bound: a setter stores through SetValue, which
    /// raises PropertyChanged for the calling property.
    /// </summary>
    public class NotifyUserControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and, when isNotify is set, notifies the calling property (or the name
        /// given).
        /// </summary>
        protected void SetValue<T>(ref T field, T value, bool isNotify = true, [CallerMemberName] string propertyName = null)
        {
            field = value;
            if (isNotify)
            {
                NotifyPropertyChanged(propertyName);
            }
        }
    }
}
