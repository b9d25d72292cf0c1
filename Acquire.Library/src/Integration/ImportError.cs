namespace Acquire.Library.Integration
{
    /// <summary>
    /// An error met while running an <see cref="ImportDefinition"/>, as listed in <see cref="ImportStatus.Errors"/>.
    /// </summary>
    public class ImportError
    {
    }
}
