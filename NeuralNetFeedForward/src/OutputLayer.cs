/*
 * Holds the ten output neurons, which are driven as one unit when the network activates or
 * back-propagates. It also defines the record kept for each digit misclassified during testing.
 */
namespace NeuralNetFeedForward
{
    class OutputLayer
    {
        public NeuralNetFeedForward network;
        public HiddenLayer hiddenLayer;
        public OutputNeuron[] neurons;

        /// <summary>
        /// There is one neuron per digit, so the index of a neuron is the digit it stands for in
        /// setExpected and answer.
        /// </summary>
        public int nNeurons = 10;

        public OutputLayer(HiddenLayer h, NeuralNetFeedForward NETWORK)
        {
            network = NETWORK;
            hiddenLayer = h;
            neurons = new OutputNeuron[nNeurons];
            for (int a = 0; a < nNeurons; ++a)
            {
                neurons[a] = new OutputNeuron(this);
            }
        }

        public void activate()
        {
            foreach (OutputNeuron o in neurons)
            {
                o.activate();
            }
        }

        public void backPropagate()
        {
            foreach (OutputNeuron o in neurons)
            {
                o.backPropagate();
            }
        }
    }

    /// <summary>
    /// n is the position of the digit in the list passed to testDigits, and confidence is the
    /// winning output value for the wrong guess.
    /// </summary>
    class inferenceError
    {
        public int expected = 0;
        public int n = 0;
        public int guessed = 0;
        public double confidence = 0;

        public inferenceError(int EXPECTED, int N, int GUESSED, double CONFIDENCE)
        {
            expected = EXPECTED;
            n = N;
            guessed = GUESSED;
            confidence = CONFIDENCE;
        }
    }
}
