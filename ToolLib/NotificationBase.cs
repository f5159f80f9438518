using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ToolLibrary
{
    /// <summary>
    /// Base of the bindable parameter classes. It holds no public property, so that
    /// XmlSerializer writes only the derived classes' data, and its event is not serialized,
    /// so that a deep copy through BinaryFormatter does not drag the listeners along.
    /// </summary>
    [Serializable]
    public class NotificationBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public NotificationBase()
        {
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and, when isNotify is set, notifies the calling property.
        /// </summary>
        protected void SetValue<T>(ref T field, T value, bool isNotify = true, [CallerMemberName] string propertyName = null)
        {
            field = value;
            if (isNotify)
            {
                NotifyPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Stores the value and, when isNotify is set, notifies each of the given names.
        /// </summary>
        protected void SetValue<T>(ref T field, T value, bool isNotify, params string[] propertyNames)
        {
            field = value;
            if (isNotify && propertyNames != null)
            {
                foreach (string name in propertyNames)
                {
                    NotifyPropertyChanged(name);
                }
            }
        }
    }
}
