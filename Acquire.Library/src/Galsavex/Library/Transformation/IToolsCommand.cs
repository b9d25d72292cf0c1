/*
 * Declares a marker interface that extends ICommand without adding any members.
 */
using Galsavex.Library.Transformation;

namespace Galsavex.Library.Transformation
{
    public interface IToolsCommand : ICommand
	{
	}
}
