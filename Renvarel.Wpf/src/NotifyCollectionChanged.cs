using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Renvarel.Wpf
{
    /// <summary>
    /// Base for collections that raise collection and property change events, from inside through
    /// the protected Fire methods and from outside through the extension interfaces.
    /// </summary>
    public abstract class NotifyCollectionChanged : INotifyCollectionChangedExtension
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every collection change goes through this method, so an override sees each one.
        /// </summary>
        protected virtual void FireCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
        }

        protected void FireCollectionChanged(NotifyCollectionChangedAction action, object item)
        {
            FireCollectionChanged(new NotifyCollectionChangedEventArgs(action, item));
        }

        protected void FireCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            FireCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));
        }

        protected void FireCollectionChanged(NotifyCollectionChangedAction action, object newItem, object oldItem, int index)
        {
            FireCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index));
        }

        /// <summary>
        /// Several items changed at once; the event carries them as a list.
        /// </summary>
        protected void FireCollectionChanged(NotifyCollectionChangedAction action, IEnumerable items)
        {
            FireCollectionChanged(new NotifyCollectionChangedEventArgs(action, items.Cast<object>().ToList()));
        }

        protected void FireCollectionReset()
        {
            FireCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected void FirePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        bool INotifyCollectionChangedExtension.FireCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var subscribed = CollectionChanged != null;
            FireCollectionChanged(e);
            return subscribed;
        }

        bool INotifyPropertyChangedExtension.FirePropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, e);
            return handler != null;
        }
    }
}
