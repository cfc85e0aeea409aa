/*
 * Scales each image byte from 0–255 to 0–1, so 255 becomes 1.0, into one array reused for every
 * image.
 */
using digitImages;

namespace NeuralNetFeedForward
{
    class InputLayer
    {
        public double[] inputs = new double[28 * 28];

        public void setInputs(DigitImage image)
        {
            for (int i = 0; i < inputs.Length; ++i)
            {
                inputs[i] = image.pixels[i] / 255.0;
            }
        }
    }
}
