namespace Galsavex.Library.Transformation
{
	/// <summary>
	/// Base of the ArcGIS commands. It is given the tool executable and the settings it is run
	/// with, and keeps neither, as nothing reads them back.
	/// </summary>
	public abstract class ArcCommandBase
	{
		protected ArcCommandBase (string executable, IProjArguments settings)
		{
		}
	}
}
