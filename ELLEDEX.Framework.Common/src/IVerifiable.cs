namespace ELLEDEX.Framework.Common
{
    /// <summary>
    /// Objects that can check themselves and report errors rather than throw.
    /// </summary>
    public interface IVerifiable
    {
        // read-only properties
        bool Validated { get; }

        // public methods
        ValidationErrors Validate();
    }
}
