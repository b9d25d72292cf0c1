namespace Galsavex.Library.Transformation
{
	/// <summary>
	/// A transformation command. The first commit runs none, so it declares no members.
	/// </summary>
	public interface ICommand
	{
	}
}
