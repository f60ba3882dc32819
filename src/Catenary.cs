/*
 * Builds a function y(x) for a hanging rope of length L through two points. It solves the catenary
 * length equation for its parameter with Newton's method, then shifts cosh so the curve passes
 * through the first point.
 */
using System;

public static class Catenary
{
    public static readonly double tolerance = 1e-5;

    public delegate double DelegateFunction(double x);

    public static DelegateFunction Generate(double P1x, double P1y, double P2x, double P2y, double L)
    {
        double dx = P2x - P1x;
        double dy = P2y - P1y;

        DelegateFunction f = delegate(double a0)
        {
            return (2 * a0 * Math.Sinh(dx / (2 * a0)) - Math.Sqrt(L * L - dy * dy));
        };

        DelegateFunction df = delegate(double a0)
        {
            return (2 * Math.Sinh(dx / (2 * a0)) - dx * Math.Cosh(dx / (2 * a0)) / a0);
        };

        // Starting guess for the parameter. The square root is real only when L exceeds |dy|, and
        // the logarithm needs a positive dx.
        double initGuess = dx / (4 * Math.Log(2 * Math.Sqrt(L * L - dy * dy) / dx));
        double a0sol = SolveNumerically(f, df, initGuess, tolerance, 200.0);

        double Sx = 0.5 * (a0sol * Math.Log((L + dy) / (L - dy)) - dx);

        var Ox = Sx - P1x;
        // Chosen so the curve at v = P1x evaluates to a0sol·cosh(Sx/a0sol) + Oy, which is exactly
        // P1y.
        var Oy = P1y - a0sol * Math.Cosh(Sx / a0sol);

        return delegate(double v)
        {
            return a0sol * Math.Cosh((v + Ox) / a0sol) + Oy;
        };
    }

    public static double SolveNumerically(DelegateFunction f, DelegateFunction df, double x0, double maxError, double maxIterations)
    {
        double solvedA0 = x0 - f(x0) / df(x0);
        double lastA0 = x0;

        int i = 0;

        // Stops once a Newton step moves less than maxError or after maxIterations+1 steps. A step
        // that becomes infinite is returned at once.
        while (i <= maxIterations && Math.Abs(solvedA0 - lastA0) > maxError)
        {
            lastA0 = solvedA0;
            solvedA0 = solvedA0 - f(solvedA0) / df(solvedA0);

            if (double.IsInfinity(solvedA0))
                return solvedA0;

            i++;
        }

        return solvedA0;
    }
}
