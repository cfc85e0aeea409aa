/*
 * Activation functions for a network: squash applies the function picked by the shared static
 * activationType, and derivative gives its slope from the squashed value, so both must run under
 * the same setting.
 */
using System;

namespace squashFunctions
{
    public class Utils
    {
        public enum ActivationType
        {
            SIGMOID,
            TANH,
            RELU,
            LEAKYRELU
        }

        /// <summary>
        /// Read by both squash and derivative; changing it between the two calls pairs mismatched
        /// formulas.
        /// </summary>
        public static ActivationType activationType = ActivationType.LEAKYRELU;

        public static double squash(double x)
        {
            if (activationType == ActivationType.TANH)
                return hyTan(x);
            if (activationType == ActivationType.RELU)
                return Math.Max(x, 0);
            if (activationType == ActivationType.LEAKYRELU)
                if (x >= 0)
                    return x;
                else
                    return x * 0.15;
            return sigmoid(x);
        }
        
        /// <summary>
        /// Expects squash's output, not the raw input: sigmoid gives 0.5 at zero, so the slope is
        /// 0.5 * (1 - 0.5) = 0.25; the ReLU sign tests still hold because squashing keeps the sign.
        /// </summary>
        public static double derivative(double x)
        {
            if (activationType == ActivationType.TANH)
                return derivativeOfTanHofX(x);
            if (activationType == ActivationType.RELU)
                return x > 0 ? 1 : 0;
            if (activationType == ActivationType.LEAKYRELU)
                return x >= 0 ? 1.0 : 0.15;
            return derivativeOfSigmoidOfX(x);
        }

        public static double sigmoid(double x)
        {
            return 1.0d / (1 + Math.Exp(-x));
        }

        public static double derivativeOfSigmoid(double x)
        {
            double result = sigmoid(x);
            return result * (1 - result);
        }

        public static double derivativeOfSigmoidOfX(double sigmoidOfX)
        {
            return sigmoidOfX * (1 - sigmoidOfX);
        }

        public static double hyTan(double x)
        {
            return Math.Tanh(x);
        }

        public static double derivativeOfTanH(double x)
        {
            return derivativeOfTanHofX(hyTan(x));
        }

        public static double derivativeOfTanHofX(double tanHofX)
        {
            return 1 - tanHofX * tanHofX;
        }

        public static double dotProduct(double[] a, double[] b)
        {
            double sum = 0;
            // Runs over a's length, so b needs at least that many elements; extra ones in b are
            // ignored and empty arrays give 0.
            for (int i = 0; i < a.Length; i++)
            {
                sum += a[i] * b[i];
            }

            return sum;
        }
    }
    
}
