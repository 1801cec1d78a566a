using System.Collections.Specialized;

namespace Renvarel.Wpf
{
    /// <summary>
    /// Collection change notifications that can be raised from outside the implementing type.
    /// </summary>
    public interface INotifyCollectionChangedExtension
        : INotifyCollectionChanged, INotifyPropertyChangedExtension
    {
        /// <summary>
        /// Invokes the CollectionChanged event with the provided arguments if the event is implemented
        /// </summary>
        /// <returns>true if the event was invoked</returns>
        bool FireCollectionChanged(NotifyCollectionChangedEventArgs e);
    }
}
