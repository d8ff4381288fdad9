/*
 * Static helpers for integrating t^(p-1)·exp(-mu·t) between two positive limits through incomplete
 * gamma values. Gamma uses PLim to choose between two continued fractions, both evaluated by
 * ModifiedLentzMethod, and an integration-by-parts sum for negative arguments.
 * IntegrateGammaFunction subtracts the two limit terms in log-scaled form. When that subtraction
 * cancels most of the value, it falls back to Romberg quadrature. Pugh supplies a log-scale
 * reference from the DK coefficients.
 */
using System;
using Astro.DataTypes;
using MathNet.Numerics.LinearAlgebra;
using static System.Math;




namespace Astro.Numerics.Integration.ContinuedFractions
{
   
	[Obsolete]
	public class GammaIntegrator
	{
		//precalculated values for Pugh algorithm
		protected static readonly double[] DK =
			new double[] { 0.000024857408913875355, 1.051423785817220,
				-3.4568709722201625, 4.512277094668948, -2.9828522532357664,
				1.056397115771267, -0.19542877319164587,
				0.017097054340444120, -0.0005719261174043057,
				0.000004633994733599057, -0.0000000027199490848860772 };

		

		/// <summary>
		/// Multiplies the running result by the ratio delta at each step; it stops when delta is
		/// within 2.22e-16 of 1 or the coefficients run out. Both arrays must be non-empty and of
		/// equal length, and b[0] must be nonzero.
		/// </summary>
		protected static double ModifiedLentzMethod(double[] a, double[] b)
		{
			if (a.Length == 0 || b.Length == 0)
				throw new ArgumentException("a and b must contain values.");

			if (a.Length != b.Length)
				throw new ArgumentException("a and b must be the same length.");

			if (b[0] == 0.0)
				throw new ArgumentException("First value in b cannot be zero.");

			double result = a[0] / b[0];

			// Because cn starts infinite, the first a[n]/cn is 0, so cn begins as b[1].
			double cn = double.PositiveInfinity;

			double dn = 1.0 / b[0];

			double delta;

			int n = 1;

			do
			{
				dn = b[n] + a[n] * dn;
				// A zero denominator is replaced so that the next reciprocal stays finite.
				if (dn == 0)
					dn = double.MinValue;

				cn = b[n] + a[n] / cn; if (cn == 0) cn = double.MinValue;
				dn = 1.0 / dn;
				delta = cn * dn;
				result = result * delta;

				n++;

			} while (Abs(delta - 1.0) >= 2.22e-16 && n < a.Length);



			return result;

		}

		/// <summary>
		/// Requires x &lt; 0 and |x| &gt; max(1, p - 1). Correction terms build up in c while m
		/// steps down by 2 per term. It stops after at most floor((p - 2) / 2) iterations or when a
		/// term drops below c·2.22e-16; odd p adds one trailing term.
		/// </summary>
		protected static double                                                                                                                                                                                                                               RecIntByParts(int p, double x)
		{
			if (!(x < 0))
				throw new ArgumentException("x must be negative.");

			if(!(Abs(x) > Max(1, p - 1)))
				throw new ArgumentException("The maximum value of the set (1, p - 1) must be greater than |x|.");

			double xMinus = -x;
			double xInv = 1.0 / xMinus;

			int m = p - 1;

			double c = xInv * (xMinus - m);


			int n = 1;

			double delta;

			do
			{
				xInv = m * (m - 1) / Pow(xMinus, 2);
				m -= 2;
				delta = xInv * (xMinus - m);
				c += delta;
				n++;


			}
			while (n <= Floor((p - 2) / 2.0) && delta >= c * 2.22e-16);


			//Extra term
			if (delta >= (c * 2.22e-16) && ((p % 2) != 0))
				c += (m * xInv / xMinus);


			// The leading term (-1)^p·exp(x)·(p-1)!/|x|^(p-1) is formed through logs, then its sum
			// with c is divided by |x|.
			return (Pow(-1.0, p) * Exp(-xMinus + Log(MathUtils.Factorial((uint)(p - 1))) - (p - 1) * Log(xMinus)) + c) / xMinus;

		}

		/// <summary>
		/// n is the number of continued-fraction coefficients. For example, x = -16 gives PLim 15,
		/// so p = 20 uses the first fraction while p = 3 goes to RecIntByParts, whose bound |x|
		/// &gt; max(1, 2) holds.
		/// </summary>
		protected static double Gamma(int p, double x, int n = 20)
		{
			if (p <= 0)
				throw new ArgumentException("p must be positive.");






			double r = PLim(x);

			double[] a = new double[n];
			double[] b = new double[n];

			if (p >= r)
			{
				for (int i = 0; i < n; i++)
				{
					if (i == 0)
						a[i] = 1.0;
					else
					{
						// Odd i gives -(p - 1 + (i+1)/2)·x with integer division and even i gives
						// (i/2)·x; for example, p = 2 yields a = 1, -2x, x, -3x, 2x.
						if (i % 2 == 1) a[i] = -(p - 1 + (i + 1) / 2) * x;
						else a[i] = (i / 2) * x;
					}

					b[i] = p + i;
				}

				
			}
			else if (x >= 0.0)
			{
				for (int i = 0; i < n; i++)
				{
					if (i == 0)
						a[i] = 1.0;
					else
						a[i] = -i * (i - p);

					// For example, x = 5 and p = 2 give b[0] = 5 + 1 - 2 = 4, and each later b
					// grows by 2.
					b[i] = x + 2 * (i + 1) - 1.0 - p;
				}
			}
			else
				return RecIntByParts(p, x);
			
			



			return ModifiedLentzMethod(a, b);
		}
		
		/// <summary>
		/// Builds a log-scale value from the DK sum over p - 1 + i; IntegrateGammaFunction uses it
		/// as the reference scale in the middle region.
		/// </summary>
		protected static double Pugh(int p)
		{
			if (p <= 0)
				throw new ArgumentException("p must be positive.");

			double dn = DK[0];
			for (int i = 1; i < DK.Length; i++)
			{
				dn += DK[i] / (p - 1.0 + i);
			}

			return Log(2.0 * Sqrt(0.8652559794322651) * dn) - p + p * Log(p + 10.900511);


		}
		/// <summary>
		/// Integrates t^(p - 1)exp(-mu*t) from t = x to t = y
		/// </summary>
		protected static (double value, double log) IntegrateGammaFunction(double mu, double x, double y, object p)
		{
			
			
			// Both limits must be positive, and y may be infinite only when mu > 0.
			if (x <= 0 || y <= 0)
				throw new ArgumentException("x and y must be positive real numbers.");

			if (y == double.PositiveInfinity && mu <= 0)
				throw new ArgumentException("y cannot be positive infinity if mu is not positive.");

			// p arrives as an object; when mu is negative, only a boxed int passes.
			if(p.GetType() != typeof(int) && mu < 0)
				throw new ArgumentException("p must be an integer if mu < 0.");
			

			// Limits closer than 2.22e-16 give an empty integral, returned as value 0 with log
			// negative infinity.
			if(Abs(x - y) <= 2.22e-16)
			{
				return (0.0, double.NegativeInfinity);
			}


			double deltaj, deltai, logb, logdelta, pg, pg_dv, mx, my;

			double gam_p_yval, maxVal, log_gam_p_yval;

			// p is converted to double here and truncated to int for every Gamma and Pugh call.
			p = Convert.ToDouble(p);

			//Solve Gamma(p, mu*x) incomplete version
			double gam_p_x = Gamma((int)(double)p, mu * x, 20);
			double gam_p_y = Gamma((int)(double)p, mu * y);

			// Log scale factors are -mu·x + p·log x and the same for y; an infinite y gets
			// negative infinity, so its term vanishes.
			double log_gam_p_x = -mu * x + (double)p * Log(x);
			double log_gam_p_y;

			if (y < double.PositiveInfinity)
				log_gam_p_y = -mu * y + (double)p * Log(y);
			else
				log_gam_p_y = double.NegativeInfinity;



			// The region decides which limit term is the reference (deltai, logdelta) and which is
			// subtracted. For mu > 0, p below PLim(mu·x) keeps x as reference and p at or above
			// PLim(mu·y) swaps to y. In between, Pugh gives the reference and both terms are
			// combined over their larger log scale.
			if (mu < 0.0)
			{
				deltai = gam_p_x;
				logdelta = log_gam_p_x;

				deltaj = gam_p_y;
				logb = log_gam_p_y;
			}
			else if (mu > 0)
			{
				mx = PLim(mu * x);
				my = PLim(mu * y);

				if ((double)p < mx)
				{
					deltai = gam_p_x;
					logdelta = log_gam_p_x;

					deltaj = gam_p_y;
					logb = log_gam_p_y;

				}
				else if((double)p >= mx && (double)p < my)
				{
					deltai = 1.0;
					logdelta = Pugh((int)(double)p); ;

					maxVal = Max(log_gam_p_x, log_gam_p_y);
					logb = maxVal;

					//Take log of Gamma(p, y) + Gamma(p, x) to factor x, y terms
					if (maxVal == double.NegativeInfinity)
						deltaj = 0.0;
					else
						deltaj = gam_p_x * Exp(log_gam_p_x - maxVal) + gam_p_y * Exp(log_gam_p_y - maxVal);
				}
				else
				{
					deltai = gam_p_y;
					logdelta = log_gam_p_y;

					deltaj = gam_p_x;
					logb = log_gam_p_x;
				}
			}
			else
				throw new ArgumentException("Mu cannot be zero.");

			// deltaj is rescaled to logdelta's scale, so pg·exp(logdelta) is the difference of the
			// two terms.
			pg = deltai - deltaj * Exp(logb - logdelta);

			pg_dv = logdelta;



			// When less than 20% of the reference survives the subtraction and y is finite, the
			// value is recomputed by quadrature.
			if(y < double.PositiveInfinity && pg/deltai < 0.2)
			{
				log_gam_p_yval = -mu * y + (double)p * Log(y);
				gam_p_yval = Romberg(mu, x, y, (double)p, 1e-6, 20);
			}
			else
			{
				gam_p_yval = pg;
				log_gam_p_yval = pg_dv;
			}
			

			return (gam_p_yval, log_gam_p_yval);
		}

		/// <summary>
		/// Evaluates s^(p-1)·exp(-mu·s) divided by y^p·exp(-mu·y), the same scale as the log
		/// returned with the Romberg result.
		/// </summary>
		private static double Integrand(double s, double mu, double p, double y)
		{
			return Pow(s, p - 1.0) * Exp(-mu * s + mu * y - p * Log(y));

		}

		/// <summary>
		/// Example: x = -16 gives 5·4 - 5 = 15, any x in [-9, 0] gives 0, and a positive x is
		/// returned unchanged.
		/// </summary>
		protected static double PLim(double x)
		{
			if (x < -9) return 5.0 * Sqrt(Abs(x)) - 5.0;
			else if (x >= -9 &&  x <= 0.0) return 0.0;
			else return x;
		}

		/// <summary>
		/// Row i halves the step and adds the 2^(i-1) new midpoints x + (2j-1)·h to the trapezoid
		/// sum; columns then apply Richardson extrapolation with factors 4^j. For example, row 1
		/// has h = (y - x)/2 and one midpoint at x + h. It stops after n rows or when the last two
		/// entries of the newest row agree to tol·2.22e-16 relative.
		/// </summary>
		protected static double Romberg(double mu, double x, double y, double p, double tol = 1e-6, int n = 20)
		{
			double[,] romberg = new double[n, n];
			double[] h = new double[n];

			romberg[0, 0] = ((y - x) / 2.0) * (Integrand(x, mu, p, y) + Integrand(y, mu, p, y));
			h[0] = 0;

			int i = 1;

			do
			{
				h[i] = (y - x) / Pow(2.0, i);

				double r = 0;
				for(int j = 1; j <= Pow(2.0, i - 1); j++)
				{
					r += Integrand(x + ((2*j - 1)*h[i]), mu, p, y);
				}

				romberg[i, 0] = (0.5 * romberg[i - 1, 0]) + (h[i] * r);

				for (int j = 1; j <= i; j++)
					romberg[i, j] = (Pow(4.0, j)*romberg[i, j - 1] - romberg[i - 1, j - 1]) / (Pow(4.0, j) - 1.0);

				i++;


			} while ((Abs(romberg[i - 1, i - 1] - romberg[i - 1, i - 2]) / Abs(romberg[i - 1, i - 1])) > tol*2.22e-16 && i < n);

			return romberg[i - 1, i - 1];
		}


	}
}
