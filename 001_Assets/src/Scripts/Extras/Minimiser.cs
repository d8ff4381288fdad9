/*
 * Finds a minimum of a one-dimensional function on [lower, upper] with Brent's method, one step at
 * a time, while the caller evaluates the function. The constructor returns the first probe x, and
 * the caller passes f(x) to CompleteSetup. After that, each UpdateU proposes the next point u. The
 * caller evaluates f(u) and passes it to UpdateXAndFx, which narrows the bracket [a, b].
 * CheckCriterion reads the midpoint and tolerance stored by the most recent UpdateU.
 */
using System;


public class Minimiser
{
    protected double a, b, c, d, e, m, p, q, r, t2, v, w, fv, fw;

    public Minimiser(double TOL, double lower, double upper, out double x)
    {
        a = lower;
        b = upper;
        // About 0.382, the golden-section fraction. The first probe lies that far into the
        // bracket, e.g. 3.82 for [0, 10].
        c = ((3f - Math.Sqrt(5.0f)) / 2.0f);
        v = a + c * (b - a);
        w = v;
        x = v;
        e = 0;
    }

    public void CompleteSetup(double fx)
    {
        fv = fx;
        fw = fx;
    }

	public void UpdateU(double TOL, double x, double fx, out double u )
    {
        m = 0.5 * (a + b);
        p = q = r = 0.0;
        t2 = 2 * TOL;

        // A parabolic step through x, w and v is only tried once the step before last exceeded
        // TOL; p/q then moves x to the parabola's minimum.
        if (Math.Abs(e) > TOL)
        {
            r = (x - w) * (fx - fv);
            q = (x - v) * (fx - fw);
            p = (x - v) * q - (x - w) * r;
            q = 2 * (q - r);

            if (q > 0)
                p = -p;
            else
                q = -q;

            r = e; e = d;
        }

        if ((Math.Abs(p) < Math.Abs(0.5 * q * r)) && (p > q * (a - x)) && (p < q * (b - x)))
        {
            d = p / q;
            u = x + d;

            if (((u - a) < t2) || ((b - u) < t2))
            {
                d = (x < m) ? TOL : -TOL;
            }
        }
        else
        {
            // Golden-section fallback: step 0.382 of the way into the larger part of the bracket,
            // on the far side of the midpoint from x.
            e = ((x < m) ? b : a) - x;
            d = c * e;
        }

        u = x + ((Math.Abs(d) > TOL) ? d : ((d > 0) ? TOL : -TOL));
    }

    public void UpdateXAndFx(double TOL, double u, ref double x, double fu, ref double fx)
    {
        if (fu < fx)
        {
            if (u < x)
                b = x;
            else
                a = x;

            v = w; fv = fw; w = x; fw = fx; x = u; fx = fu;
        }
        else
        {
            if (u < x)
                a = u;
            else
                b = u;

            if ((fu < fw) || (Math.Abs(w - x) < TOL))
            {
                v = w; fv = fw; w = u; fw = fu;
            }
            else if ((fu < fv) || (Math.Abs(v - x) < TOL) || (Math.Abs(v - w) < TOL))
            {
                v = u; fv = fu;
            }
        }
    }

    public bool CheckCriterion(double x)
    {
        double decider = t2 - 0.5 * (b - a);
        if (Math.Abs(x - m) < decider)
        {
            return true;
        }

        return false;
    }
}
