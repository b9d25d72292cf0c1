namespace Galsavex.Library.Transformation
{
	/// <summary>
	/// A command that runs an ArcGIS tool executable.
	/// </summary>
	public interface IArcCommand : IToolsCommand
	{
	}
}
