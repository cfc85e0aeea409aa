/*
 * Trains and tests a feed-forward digit classifier with one hidden layer and ten outputs, and
 * saves or loads its weights as text. The input, hidden and output layers are static, so every
 * instance shares them and each call to create() replaces them. For each digit, setInputs loads
 * the image, setExpected sets the one-hot targets, activate runs hidden then output, and training
 * follows with backPropagate. Testing instead reads the strongest output through answer and
 * records each miss in errors.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using digitImages;
using squashFunctions;

namespace NeuralNetFeedForward
{
    class NeuralNetFeedForward
    {
        /// <summary>
        /// The members are cast by number to Utils.ActivationType in activate, so their order must
        /// match that enum.
        /// </summary>
        public enum ActivationType
        {
            SIGMOID,
            TANH,
            RELU,
            LEAKYRELU
        }

        public ActivationType activationType = ActivationType.LEAKYRELU;

        //set this to true to decrease the learning rate as more training occurs to ensure the network converges
        public static bool decreaseRate = false;
        /// <summary>
        /// The instance field learningRate starts from this value when the network is built.
        /// </summary>
        public static double learningRateInitial = 0.01;
        public double learningRate = learningRateInitial;
        public static double learningRateMinimum = 0.0001;
        public static double learningRateMax = 0.01;

        //a convergance is the amount it increments toward the final result as it decreases the learning rate
        public static double learningRateIncrement = 0.0000005;
        //if learning rate does not decrease a lot then positive weights can cause the network to get stuck on local maxima
        //this will cause errors to repeatedly be found on the same sets, for example almost all incorrectly guessed 7's
        public static int decreaseRateTriggerTotalDigits = 20000;
        public static bool maxRateReached = false;

        //seems to converge better this way in some cases
        public static bool usePositiveWeights = false;

        public static bool testing = false;

        public List<inferenceError> errors = new List<inferenceError>();

        /// <summary>
        /// The parameterless constructor keeps this default of 30 hidden neurons.
        /// </summary>
        public int nFirstHiddenLayerNeurons = 30;
        public NeuralNetFeedForward(int NNeurons)
        {
            nFirstHiddenLayerNeurons = NNeurons;
            create();
        }

        public static int expected;
        /// <summary>
        /// Builds one-hot targets, so EXPECTED 3 gives neuron 3 a target of 1 and the other nine 0;
        /// a value outside 0..9 leaves every target at 0.
        /// </summary>
        public void setExpected(int EXPECTED)
        {
            expected = EXPECTED;
            for (int n = 0; n < outputLayer.neurons.Length; ++n)
            {
                if (n == EXPECTED)
                {
                    outputLayer.neurons[n].expectedValue = 1;
                }
                else
                {
                    outputLayer.neurons[n].expectedValue = 0;
                }
            }
        }

        /// <summary>
        /// The seed is the current millisecond, so only 1000 distinct weight sequences are
        /// possible.
        /// </summary>
        public static Random rand = new Random(DateTime.Now.Millisecond);

        public NeuralNetFeedForward()
        {
            create();
        }

        /// <summary>
        /// Loops over a.Length, so b must be at least as long as a.
        /// </summary>
        public static double dotProduct(double[] a, double[] b)
        {
            double sum = 0;
            for (int w = 0; w < a.Length; ++w)
            {
                sum += a[w] * b[w];
            }
            return sum;
        }

        /// <summary>
        /// Writes one line per neuron, hidden neurons first and then output neurons, as the tag
        /// "hidden" or "output" followed by weights separated by spaces. Each line ends with a
        /// trailing space before the CRLF.
        /// </summary>
        public static void saveWeights(string name)
        {
            string total = "";
            foreach (HiddenNeuron h in hiddenLayer.neurons)
            {
                total += "hidden ";
                foreach (double w in h.weights)
                {
                    total += w.ToString() + " ";
                }
                total += "\r\n";
            }
            foreach (OutputNeuron o in outputLayer.neurons)
            {
                total += "output ";
                foreach (double w in o.weights)
                {
                    total += w.ToString() + " ";
                }
                total += "\r\n";
            }

            try
            {
                StreamWriter sw = new StreamWriter(name);
                sw.Write(total);
                sw.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
        }
        /// <summary>
        /// Fills weights in file order, using separate counters for hidden and output rows. Reading
        /// stops at the end of the file or at the first empty line. Lines with neither tag are
        /// skipped. If an error occurs, the rows already parsed stay loaded and a message box
        /// reports the error.
        /// </summary>
        public static void readWeights(string name)
        {
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(name);
                string line = sr.ReadLine();
                int h = 0;
                int o = 0;
                while (line != null && line.Length > 0)
                {
                    if (line.IndexOf("hidden") == 0)
                    {
                        // Trim removes the trailing space that saveWeights writes, so Split does
                        // not produce an empty last entry that double.Parse would reject.
                        line = line.Replace("hidden", "").Trim();
                        string[] sweights = line.Split(' ');
                        for (int w = 0; w < sweights.Length; ++w)
                        {
                            hiddenLayer.neurons[h].weights[w] = double.Parse(sweights[w]);
                        }
                        ++h;
                    }
                    else
                    {
                        if (line.IndexOf("output") == 0)
                        {
                            line = line.Replace("output", "").Trim();
                            string[] sweights = line.Split(' ');
                            for (int w = 0; w < sweights.Length; ++w)
                            {
                                outputLayer.neurons[o].weights[w] = double.Parse(sweights[w]);
                            }
                            ++o;
                        }
                    }
                    line = sr.ReadLine();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// The signed branch maps Next(0, 100000) - 50000 onto [-0.1, 0.1) by dividing by 500000,
        /// so a draw of 75000 gives 0.05. The positive branch gives values in [0, 0.1).
        /// </summary>
        public static double randomWeight()
        {
            double adjuster = 50000;
            int maxNumber = (int)adjuster;
            double shrink = 10.0;
            if (usePositiveWeights)
            {
                return rand.Next(0, maxNumber) / (adjuster * shrink);
            }
            else
            {
                return (rand.Next(0, maxNumber * 2) - maxNumber) / (adjuster * shrink);
            }
        }

        public static InputLayer inputLayer;
        public static HiddenLayer hiddenLayer;
        public static OutputLayer outputLayer;

        /// <summary>
        /// The layers are built in this order because the output layer is constructed from the
        /// hidden layer just created.
        /// </summary>
        public void create()
        {
            inputLayer = new InputLayer();
            hiddenLayer = new HiddenLayer(nFirstHiddenLayerNeurons, this);
            outputLayer = new OutputLayer(hiddenLayer, this);
        }

        public bool testInference(int EXPECTED, out int guessed, out double confidence)
        {
            setExpected(EXPECTED);
            activate();
            guessed = answer(out confidence);
            return guessed == EXPECTED;
        }

        //expected is the digit integer 0..9.
        public void train(int nIterations, int EXPECTED)
        {
            setExpected(EXPECTED);
            for (int n = 0; n < nIterations; ++n)
            {
                activate();
                backPropagate();
            }
        }

        public int digitsTrained = 0;
        /// <summary>
        /// Once more than 20000 digits have been trained and decreaseRate is set, each further
        /// digit lowers the rate by 0.0000005 down to 0.0001. Going from 0.01 to the floor
        /// therefore takes 19800 digits.
        /// </summary>
        public void trainDigits(List<DigitImage> digits)
        {
            foreach (DigitImage d in digits)
            {
                inputLayer.setInputs(d);
                train(1, d.label);
                ++digitsTrained;
                if (decreaseRate && digitsTrained > decreaseRateTriggerTotalDigits)
                {
                    learningRate = Math.Max(learningRate - learningRateIncrement, learningRateMinimum);
                }
            }
        }

        //returns how many were right; each wrong guess is added to errors
        public int testDigits(List<DigitImage> digits)
        {
            // errors is cleared first, so it holds only the misses from this call. The index n
            // stored with each miss refers to a position in this list.
            errors.Clear();
            int right = 0;
            for (int n = 0; n < digits.Count; ++n)
            {
                inputLayer.setInputs(digits[n]);
                int guessed;
                double confidence;
                if (testInference(digits[n].label, out guessed, out confidence))
                {
                    ++right;
                }
                else
                {
                    errors.Add(new inferenceError(digits[n].label, n, guessed, confidence));
                }
            }
            return right;
        }

        /// <summary>
        /// The hidden layer is activated before the output layer, which holds a reference to it.
        /// Utils.activationType is static, so it is set here before either layer runs.
        /// </summary>
        public void activate()
        {
            Utils.activationType = (Utils.ActivationType)activationType;
            hiddenLayer.activate();
            outputLayer.activate();
        }

        /// <summary>
        /// Runs in the reverse of activate's order, from the output layer back to the hidden layer.
        /// </summary>
        public void backPropagate()
        {
            outputLayer.backPropagate();
            hiddenLayer.backPropagate();
        }

        /// <summary>
        /// Picks the first output with the largest sigmoidOfSum, since ties do not replace the
        /// current choice. Because highest starts at 0, if every output is 0 or less the method
        /// returns -1 with a confidence of 0.
        /// </summary>
        public int answer(out double confidence)
        {
            confidence = 0;
            double highest = 0;
            int answer = -1;
            for (int n = 0; n < outputLayer.nNeurons; ++n)
            {
                double c = outputLayer.neurons[n].sigmoidOfSum;
                if (c > highest)
                {
                    confidence = c;
                    answer = n;
                    highest = c;
                }
            }
            return answer;
        }
    }
}
