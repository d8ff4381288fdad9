/*
 * Exposes a Runge–Kutta Butcher tableau: coefficient matrix A, weights B and nodes C.
 */
namespace Astro.Numerics.Integration.Utils
{
    public interface IButcherArray
    {
        double[][] A { get; }

        double[] B { get; }

        double[] C { get; }

    }
}
