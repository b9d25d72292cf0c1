namespace Galsavex.Library.Transformation
{
	/// <summary>
	/// Base of the ArcGIS commands: holds the tool executable and the settings it is run with.
	/// </summary>
	public abstract class ArcCommandBase
	{
		private readonly string executable;
		private readonly IProjArguments settings;

		protected ArcCommandBase (string executable, IProjArguments settings)
		{
			this.executable = executable;
			this.settings = settings;
		}
	}
}
