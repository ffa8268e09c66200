/// <summary>
/// Internal and outside the namespace, so it is usable only within this assembly.
/// </summary>
internal interface IRefreshable
{
    // public methods
    void Refresh();
}
