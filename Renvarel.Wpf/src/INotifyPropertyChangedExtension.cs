using System.ComponentModel;

namespace Renvarel.Wpf
{
    /// <summary>
    /// Property change notifications that can be raised from outside the implementing type.
    /// </summary>
    public interface INotifyPropertyChangedExtension
        : INotifyPropertyChanged
    {
        /// <summary>
        /// Invokes the PropertyChanged event with the provided arguments if the event is implemented
        /// </summary>
        /// <returns>true if the event was invoked</returns>
        bool FirePropertyChanged(PropertyChangedEventArgs e);
    }
}
