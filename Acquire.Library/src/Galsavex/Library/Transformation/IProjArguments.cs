namespace Galsavex.Library.Transformation
{
	/// <summary>
	/// The settings a command hands to its executable. Nothing in this project reads any of them.
	/// </summary>
	public interface IProjArguments
	{
	}
}
