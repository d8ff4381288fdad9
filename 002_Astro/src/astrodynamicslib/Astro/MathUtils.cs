/*
 * Static helpers for the astrodynamics code: angle wrapping into fixed ranges, floating-point
 * spacing, interpolation of state vectors, a factorial and a real quadratic solver. The file also
 * builds the Clohessy-Wiltshire relative-motion state transition matrix and its four 3x3 blocks.
 * The methods share no state, and each block builder computes cos(nt) and sin(nt) on its own.
 */
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Spatial.Units;
using System;

namespace Astro
{
    public static class MathUtils
    {
        #region Angles

        /// <summary>
        /// C# % keeps the sign of the dividend, so -3π/2 stays -3π/2 and the result lies in (-2π,
        /// 2π).
        /// </summary>
        public static Angle WrapOneRev(Angle a) => Angle.FromRadians(a.Radians % (2*Math.PI));
            
        /// <summary>
        /// IEEERemainder rounds the quotient to the nearest integer, giving a result in [-π, π].
        /// For example, 3π/2 maps to -π/2.
        /// </summary>
        public static Angle WrapHalfRev(Angle a) => Angle.FromRadians(Math.IEEERemainder(a.Radians, 2 * Math.PI));            
        
        public static Angle WrapQuarterRev(Angle a) => Angle.FromRadians(Math.IEEERemainder(a.Radians, Math.PI));
        
        /// <summary>
        /// 0 <= theta < 2pi
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static Angle WrapOneRevUnsigned(Angle a)
        {
            // Values above 2π are reduced with %. Negative values are shifted up by one full turn
            // after the %, so -π/2 becomes 3π/2.
            if(a.Radians > 2*Math.PI)
                return Angle.FromRadians(a.Radians % (2*Math.PI));
            else if(a.Radians < 0)
                return Angle.FromRadians(a.Radians % (2 * Math.PI) + 2 * Math.PI);
            else
                return a;
        }

        public static Angle WrapHalfRevUnsigned(Angle a)
        {
            if (a.Radians > Math.PI)
                return Angle.FromRadians(a.Radians % (Math.PI));
            else if (a.Radians < 0)
                return Angle.FromRadians(a.Radians % (Math.PI) + Math.PI);
            else
                return a;
        }

        public static Angle WrapQuarterRevUnsigned(Angle a)
        {
            if (a.Radians > 0.5*Math.PI)
                return Angle.FromRadians(a.Radians % (0.5*Math.PI));
            else if (a.Radians < 0)
                return Angle.FromRadians(a.Radians % (0.5 * Math.PI) + 0.5 * Math.PI);
            else
                return a;
        }

        public static Angle WrapQuadrant1(Angle a) => WrapQuarterRevUnsigned(a);

        /// <summary>
        /// Each quadrant variant wraps into [0, π/2] and then adds a fixed offset of 90°, 180° or
        /// 270°. For example, 100° passed to WrapQuadrant3 gives 10° + 180° = 190°.
        /// </summary>
        public static Angle WrapQuadrant2(Angle a) => WrapQuarterRevUnsigned(a) + Angle.FromDegrees(1 * 90);

        public static Angle WrapQuadrant3(Angle a) => WrapQuarterRevUnsigned(a) + Angle.FromDegrees(2 * 90);

        public static Angle WrapQuadrant4(Angle a) => WrapQuarterRevUnsigned(a) + Angle.FromDegrees(3 * 90);
        #endregion
        public static double ULP(double x)
        {
            // Adding one to the raw 64-bit pattern steps to the adjacent double, so the difference
            // is the spacing of doubles at x. For x = 1 that spacing is 2^-52.
            var bits = BitConverter.DoubleToInt64Bits(x);
            var next = BitConverter.Int64BitsToDouble(bits + 1);
            return next - x;
        }

        public static Vector<double> Lerp(double tout, double t, Vector<double> xout, double dt, Vector<double> x1)
        {
            var tempx = xout - x1;
            // Interpolates linearly from x1 at time t toward xout at time tout, evaluated at time
            // dt. dt = t returns x1 and dt = tout returns xout.
            return x1 + tempx * ((dt - t) / (tout - t));
        }


        /// <summary>
        /// Returns factorial of n
        /// </summary>
        public static uint Factorial(uint n)
        {
            // Recurses n levels deep, and 0 ends the recursion with 1, so 4 gives 4·3·2·1·1 = 24.
            if(n == 0)
                return 1;
            else
                return n * Factorial(n - 1);
        }

        public static (double,double) RealQuadraticSolver(double a, double b, double c)
        {
            var discrim = b*b - 4*a*c;
            // Only an exactly zero discriminant takes the repeated-root branch. With a=1, b=-3,
            // c=2 the discriminant is 1, and the roots come back as (2, 1), with the + root first.
            if(discrim == 0)
                return (-b/(2*a),-b/(2*a));
            else if(discrim > 0)
                return ((-b + System.Math.Sqrt(discrim))/(2*a), (-b - System.Math.Sqrt(discrim)) / (2 * a));
            else
                throw new Exception("Error: Imaginary roots.");
        }

        public static Matrix<double> GetMnst(double n, double t)
        {
            var cos = System.Math.Cos(n * t);
            var sin = System.Math.Sin(n * t);
            // The first three entries are position and the last three are velocity, with n the
            // mean motion. n must be nonzero because it divides. At t = 0 the matrix reduces to
            // the identity.
            var myArray = new[,]{{ 4 - 3 * cos, 0, 0, 1 / n * sin, 2 / n * (1 - cos), 0 },
            { 6 * (sin - n * t), 1, 0, -2 / n * (1 - cos), 1 / n * (4 * sin - 3 * n * t), 0 },
            {0, 0, cos, 0, 0, 1 / n * sin},
            {3*n*sin, 0, 0, cos, 2 * sin, 0 },
            {-6*n*(1 - cos) , 0 , 0 , -2 * sin, 4 * cos - 3, 0},
            {0,0,-n*sin,0,0,cos}};

            return Matrix<double>.Build.DenseOfArray(myArray);
        }

        /// <summary>
        /// GetM, GetN, GetS and GetT return the top-left, top-right, bottom-left and bottom-right
        /// 3x3 blocks of GetMnst. These map position to position, velocity to position, position to
        /// velocity and velocity to velocity.
        /// </summary>
        public static Matrix<double> GetM(double n, double t)
        {
            var cos = System.Math.Cos(n * t);
            var sin = System.Math.Sin(n * t);
            var myArray = new[,]{{ 4 - 3 * cos, 0, 0},
            { 6 * (sin - n * t), 1, 0},
            {0, 0, cos}};

            return Matrix<double>.Build.DenseOfArray(myArray);

        }

        public static Matrix<double> GetN(double n, double t)
        {
            var cos = System.Math.Cos(n * t);
            var sin = System.Math.Sin(n * t);
            var myArray = new[,]{
                {1 / n * sin, 2 / n * (1 - cos), 0 },
            { -2 / n * (1 - cos), 1 / n * (4 * sin - 3 * n * t), 0 },
            {0, 0, 1 / n * sin}};

            return Matrix<double>.Build.DenseOfArray(myArray);
        }

        public static Matrix<double> GetS(double n, double t)
        {
            var cos = System.Math.Cos(n * t);
            var sin = System.Math.Sin(n * t);
            var myArray = new[,]{
            {3*n*sin, 0, 0 },
            {-6*n*(1 - cos) , 0 , 0 },
            {0,0,-n*sin}};

            return Matrix<double>.Build.DenseOfArray(myArray);
        }

        public static Matrix<double> GetT(double n, double t)
        {
            var cos = System.Math.Cos(n * t);
            var sin = System.Math.Sin(n * t);
            var myArray = new[,]{
            {cos, 2 * sin, 0 },
            {-2 * sin, 4 * cos - 3, 0 },
            {0, 0, cos}};

            return Matrix<double>.Build.DenseOfArray(myArray);
        }
    }
}
