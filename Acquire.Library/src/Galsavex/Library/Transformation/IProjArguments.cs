namespace Galsavex.Library.Transformation
{
	/// <summary>
	/// The settings a command hands to its executable. The first commit reads none of them.
	/// </summary>
	public interface IProjArguments
	{
	}
}
