// Stand-in for Meta.Numerics' Distribution and NormalDistribution (Meta.Numerics.Statistics.Distributions):
// the normal distribution computed for real (erf by series / continued fraction, inverse by Acklam's
// approximation refined with Halley steps).
using System;

namespace Meta.Numerics.Statistics.Distributions
{
    public abstract class Distribution
    {
        public abstract double Mean { get; }
        public abstract double StandardDeviation { get; }
        public virtual double Variance { get { return StandardDeviation * StandardDeviation; } }
        public abstract double ProbabilityDensity(double x);
        public abstract double LeftProbability(double x);
        public virtual double RightProbability(double x) { return 1.0 - LeftProbability(x); }
        public abstract double InverseLeftProbability(double P);
        public virtual double InverseRightProbability(double Q) { return InverseLeftProbability(1.0 - Q); }
    }

    public class NormalDistribution : Distribution
    {
        readonly double m_mu;
        readonly double m_sigma;

        public NormalDistribution() : this(0.0, 1.0) { }

        public NormalDistribution(double mu, double sigma)
        {
            if (!(sigma > 0.0))
                throw new ArgumentOutOfRangeException("sigma");
            m_mu = mu;
            m_sigma = sigma;
        }

        public override double Mean { get { return m_mu; } }
        public override double StandardDeviation { get { return m_sigma; } }

        public override double ProbabilityDensity(double x)
        {
            double z = (x - m_mu) / m_sigma;
            return Math.Exp(-0.5 * z * z) / (Math.Sqrt(2.0 * Math.PI) * m_sigma);
        }

        public override double LeftProbability(double x)
        {
            return StandardLeft((x - m_mu) / m_sigma);
        }

        public override double RightProbability(double x)
        {
            return StandardLeft(-(x - m_mu) / m_sigma);
        }

        public override double InverseLeftProbability(double P)
        {
            if (P < 0.0 || P > 1.0)
                throw new ArgumentOutOfRangeException("P");
            return m_mu + m_sigma * StandardInverse(P);
        }

        public override double InverseRightProbability(double Q)
        {
            if (Q < 0.0 || Q > 1.0)
                throw new ArgumentOutOfRangeException("Q");
            return m_mu - m_sigma * StandardInverse(Q);
        }

        static double StandardLeft(double z)
        {
            return 0.5 * Erfc(-z / Math.Sqrt(2.0));
        }

        static double Erfc(double x)
        {
            if (x < 0.0)
                return 2.0 - Erfc(-x);
            if (x < 2.0)
                return 1.0 - ErfSeries(x);
            return ErfcContinuedFraction(x);
        }

        // erf(x) = 2/sqrt(pi) * sum (-1)^n x^(2n+1) / (n! (2n+1))
        static double ErfSeries(double x)
        {
            double term = x, sum = x, x2 = x * x;
            for (int n = 1; n < 100; n++)
            {
                term *= -x2 / n;
                double add = term / (2 * n + 1);
                sum += add;
                if (Math.Abs(add) < 1e-17 * Math.Abs(sum))
                    break;
            }
            return 2.0 / Math.Sqrt(Math.PI) * sum;
        }

        // erfc(x) = exp(-x^2)/sqrt(pi) * 1/(x + (1/2)/(x + 1/(x + (3/2)/(x + ...)))), by the modified Lentz method.
        static double ErfcContinuedFraction(double x)
        {
            const double tiny = 1e-300;
            double f = x, c = x, d = 0.0;
            for (int n = 1; n < 300; n++)
            {
                double a = n * 0.5;
                d = x + a * d;
                if (Math.Abs(d) < tiny) d = tiny;
                c = x + a / c;
                if (Math.Abs(c) < tiny) c = tiny;
                d = 1.0 / d;
                double delta = c * d;
                f *= delta;
                if (Math.Abs(delta - 1.0) < 1e-16)
                    break;
            }
            return Math.Exp(-x * x) / Math.Sqrt(Math.PI) / f;
        }

        static readonly double[] A = { -3.969683028665376e+01, 2.209460984245205e+02, -2.759285104469687e+02, 1.383577518672690e+02, -3.066479806614716e+01, 2.506628277459239e+00 };
        static readonly double[] B = { -5.447609879822406e+01, 1.615858368580409e+02, -1.556989798598866e+02, 6.680131188771972e+01, -1.328068155288572e+01 };
        static readonly double[] C = { -7.784894002430293e-03, -3.223964580411365e-01, -2.400758277161838e+00, -2.549732539343734e+00, 4.374664141464968e+00, 2.938163982698783e+00 };
        static readonly double[] D = { 7.784695709041462e-03, 3.224671290700398e-01, 2.445134137142996e+00, 3.754408661907416e+00 };

        static double StandardInverse(double p)
        {
            if (p <= 0.0)
                return double.NegativeInfinity;
            if (p >= 1.0)
                return double.PositiveInfinity;
            const double low = 0.02425;
            double x;
            if (p < low)
            {
                double q = Math.Sqrt(-2.0 * Math.Log(p));
                x = (((((C[0] * q + C[1]) * q + C[2]) * q + C[3]) * q + C[4]) * q + C[5]) / ((((D[0] * q + D[1]) * q + D[2]) * q + D[3]) * q + 1.0);
            }
            else if (p <= 1.0 - low)
            {
                double q = p - 0.5, r = q * q;
                x = (((((A[0] * r + A[1]) * r + A[2]) * r + A[3]) * r + A[4]) * r + A[5]) * q / (((((B[0] * r + B[1]) * r + B[2]) * r + B[3]) * r + B[4]) * r + 1.0);
            }
            else
            {
                double q = Math.Sqrt(-2.0 * Math.Log(1.0 - p));
                x = -(((((C[0] * q + C[1]) * q + C[2]) * q + C[3]) * q + C[4]) * q + C[5]) / ((((D[0] * q + D[1]) * q + D[2]) * q + D[3]) * q + 1.0);
            }
            // Halley steps on Phi(x) - p.
            for (int i = 0; i < 2; i++)
            {
                double e = StandardLeft(x) - p;
                double u = e * Math.Sqrt(2.0 * Math.PI) * Math.Exp(0.5 * x * x);
                x -= u / (1.0 + 0.5 * x * u);
            }
            return x;
        }
    }
}
