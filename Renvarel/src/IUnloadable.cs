namespace Renvarel
{
    /// <summary>
    /// Unloadable interface, used for an object data type that can be loaded and unloaded from a storage area.
    /// </summary>
    /// <typeparam name="T">Object type to load the unloadable from or to.</typeparam>
    public interface IUnloadable<in T>
    {
        /// <summary>
        /// Unloads an object as specified by the type provided.
        /// </summary>
        /// <param name="configuration">Specifies the object or storage area to unload the unloadable object to.</param>
        /// <returns>Whether the object could be unloaded.</returns>
        bool Unload(T configuration = default(T));
    }
}
