namespace Renvarel
{
    /// <summary>
    /// Loadable interface definition for a loadable object.
    /// </summary>
    /// <typeparam name="T">Type to pass to the load method.</typeparam>
    public interface ILoadable<in T>
    {
        /// <summary>
        /// Loads an object based on the input specified.
        /// </summary>
        /// <param name="configuration">Object to load the unloadable over.</param>
        /// <returns>Whether the object could be loaded.</returns>
        bool Load(T configuration = default(T));
    }
}
