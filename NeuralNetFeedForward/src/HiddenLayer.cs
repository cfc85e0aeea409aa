/*
 * Each hidden neuron squashes the dot product of its weights with the shared input array, and the
 * layer runs every neuron in turn. A neuron's error field is filled by the output neurons during
 * their backpropagation. So the output neurons must backpropagate before this layer does, and this
 * layer must activate before the output neurons do.
 */
using squashFunctions;

namespace NeuralNetFeedForward
{
    class HiddenLayer
    {
        public NeuralNetFeedForward network;
        public HiddenNeuron[] neurons;

        public HiddenLayer(int nNeurons, NeuralNetFeedForward NETWORK)
        {
            network = NETWORK;
            neurons = new HiddenNeuron[nNeurons];
            for (int a = 0; a < nNeurons; ++a)
            {
                neurons[a] = new HiddenNeuron(this);
            }
        }

        public void activate()
        {
            foreach (HiddenNeuron h in neurons)
            {
                h.activate();
            }
        }

        public void backPropagate()
        {
            foreach (HiddenNeuron h in neurons)
            {
                h.backPropagate();
            }
        }
    }

    class HiddenNeuron
    {
        public HiddenLayer layer;
        /// <summary>
        /// One weight per input, sized from the static input layer, which must exist before any
        /// hidden neuron is built.
        /// </summary>
        public double[] weights = new double[NeuralNetFeedForward.inputLayer.inputs.Length];
        public double output;

        /// <summary>
        /// Handed on by the output neurons as they backpropagate, cleared once used.
        /// </summary>
        public double error;

        public HiddenNeuron(HiddenLayer LAYER)
        {
            layer = LAYER;
            for (int w = 0; w < weights.Length; ++w)
            {
                weights[w] = NeuralNetFeedForward.randomWeight();
            }
        }

        public void activate()
        {
            output = Utils.squash(Utils.dotProduct(weights, NeuralNetFeedForward.inputLayer.inputs));
        }

        public void backPropagate()
        {
            double delta = error * Utils.derivative(output);
            double[] inputs = NeuralNetFeedForward.inputLayer.inputs;
            for (int w = 0; w < weights.Length; ++w)
            {
                weights[w] += layer.network.learningRate * delta * inputs[w];
            }
            // Reset so the next sample's output neurons add to zero; left set, errors from earlier
            // samples would keep steering the weights.
            error = 0;
        }
    }
}
