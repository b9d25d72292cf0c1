/*
 * Holds a mutable three-dimensional point whose X, Y and Z all start at zero.
 */
namespace Galsavex.Library.Transformation
{
    public class Coordinate
    {
        public Coordinate()
        {
            X = Y = Z = 0.0d;
        }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
