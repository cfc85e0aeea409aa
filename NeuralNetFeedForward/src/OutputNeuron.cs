/*
 * Output neurons squash a weighted sum of the hidden layer's outputs. During training they push
 * error back to the hidden neurons while adjusting their own weights toward expectedValue.
 */
using squashFunctions;

namespace NeuralNetFeedForward
{
    class OutputNeuron
    {
        public OutputLayer layer;
        public double[] weights;
        public double expectedValue;
        public double sigmoidOfSum;

        public OutputNeuron(OutputLayer LAYER)
        {
            layer = LAYER;
            // One weight per hidden neuron, so the hidden layer must be built before the output
            // layer.
            weights = new double[layer.hiddenLayer.neurons.Length];
            for (int w = 0; w < weights.Length; ++w)
            {
                weights[w] = NeuralNetFeedForward.randomWeight();
            }
        }

        public void activate()
        {
            HiddenNeuron[] hidden = layer.hiddenLayer.neurons;
            double sum = 0;
            for (int h = 0; h < hidden.Length; ++h)
            {
                sum += weights[h] * hidden[h].output;
            }
            sigmoidOfSum = Utils.squash(sum);
        }

        /// <summary>
        /// Hands each hidden neuron its share of the error through the weight as it was before
        /// this step, then changes that weight.
        /// </summary>
        public void backPropagate()
        {
            // For example, expected 1 and output 0.8 give 0.2 times the slope at 0.8; an output
            // that matches gives delta 0 and leaves the weights unchanged.
            double delta = (expectedValue - sigmoidOfSum) * Utils.derivative(sigmoidOfSum);
            HiddenNeuron[] hidden = layer.hiddenLayer.neurons;
            for (int h = 0; h < hidden.Length; ++h)
            {
                hidden[h].error += delta * weights[h];
                weights[h] += layer.network.learningRate * delta * hidden[h].output;
            }
        }
    }
}
