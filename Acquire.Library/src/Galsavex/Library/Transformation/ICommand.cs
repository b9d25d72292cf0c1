namespace Galsavex.Library.Transformation
{
	/// <summary>
	/// A transformation command. Nothing in this project runs one, so it declares no members.
	/// </summary>
	public interface ICommand
	{
	}
}
