namespace ELLEDEX.Framework.Common
{
    /// <summary>
    /// Tracks whether an object changed since it was last marked unchanged.
    /// </summary>
    public interface IModifiable
    {
        // read-only properties
        bool WasChanged { get; }

        // public methods
        void MarkUnchanged();
    }
}
