using Galsavex.Library.Transformation;
using System.Linq;

namespace Galsavex.Library.Transformation
{
	/// <summary>
	/// An ArcGIS command for generating contours from raster data
	/// </summary>
	public class DxfContourCommand : ArcCommandBase, IArcCommand
	{
		/// <summary>
		/// Adds no behaviour of its own; the executable and settings are handled entirely by the
		/// base class.
		/// </summary>
		public DxfContourCommand (string executable, IProjArguments settings)
			: base (executable, settings)
		{
		}
	}
}
