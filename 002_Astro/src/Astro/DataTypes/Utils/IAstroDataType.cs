/*
 * Lets an astro data type export its values as a MathNet vector of doubles.
 */
using MathNet.Numerics.LinearAlgebra;

namespace Astro.DataTypes.Utils
{
    public interface IAstroDataType
    {
        Vector<double> ToVector();
    }
}
