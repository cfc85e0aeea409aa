/*
 * xUnit tests that train on 40 synthetic patterns, check one hand-set backpropagation step,
 * round-trip weights through a file, watch the learning rate fall, read tiny IDX files and compare
 * each derivative with a numeric slope. Layers, the random source, the activation and the rate
 * settings live in static fields that every test shares. So tests run one at a time, and settings
 * a test changes are reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using digitImages;
using squashFunctions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NeuralNetFeedForward.Tests
{
    public class NetworkTests
    {
        // digit d lights the pixels whose index modulo 10 is d; each of 4 variants leaves a quarter out
        static List<DigitImage> patterns()
        {
            List<DigitImage> digits = new List<DigitImage>();
            for (int v = 0; v < 4; ++v)
            {
                for (int d = 0; d < 10; ++d)
                {
                    byte[] pixels = new byte[784];
                    for (int i = d; i < pixels.Length; i += 10)
                    {
                        // For d = 3 and v = 1, pixels 3, 23 and 33 are 255 while 13 is 0, since 13
                        // / 10 = 1.
                        pixels[i] = (i / 10) % 4 == v ? (byte)0 : (byte)255;
                    }
                    digits.Add(new DigitImage(pixels, d));
                }
            }
            return digits;
        }

        static NeuralNetFeedForward trained(Utils.ActivationType type, int passes)
        {
            // Reseeding the static generator before building gives every call the same starting
            // weights, so results don't depend on test order.
            NeuralNetFeedForward.rand = new Random(6);
            NeuralNetFeedForward network = new NeuralNetFeedForward(30) { activationType = (NeuralNetFeedForward.ActivationType)type };
            for (int p = 0; p < passes; ++p)
            {
                network.trainDigits(patterns());
            }
            return network;
        }

        [Theory]
        [InlineData(Utils.ActivationType.SIGMOID)]
        [InlineData(Utils.ActivationType.TANH)]
        [InlineData(Utils.ActivationType.RELU)]
        [InlineData(Utils.ActivationType.LEAKYRELU)]
        public void trainedDigitsAreRightAndAWrongGuessIsRecorded(Utils.ActivationType type)
        {
            // Starts from a value one below SIGMOID, which none of the cases use, so the later
            // check shows the network itself set Utils.activationType.
            Utils.activationType = Utils.ActivationType.SIGMOID - 1;
            NeuralNetFeedForward network = trained(type, 100);
            List<DigitImage> digits = patterns();
            // 40 = 4 variants × 10 digits, all guessed right after 100 passes.
            Assert.Equal(40, network.testDigits(digits));
            Assert.Equal(type, Utils.activationType);

            // Index 3 is variant 0 of digit 3; relabelled 5 while the network still answers 3, it
            // becomes the one miss: expected 5, index 3, guessed 3.
            digits[3].label = 5;
            Assert.Equal(39, network.testDigits(digits));
            inferenceError error = Assert.Single(network.errors);
            Assert.Equal(new[] { 5, 3, 3 }, new[] { error.expected, error.n, error.guessed });
        }

        [Fact]
        public void hiddenNeuronsLearnThroughTheOutputWeightsAsTheyWereBeforeTheStep()
        {
            NeuralNetFeedForward network = new NeuralNetFeedForward(1) { learningRate = 0.5 };
            byte[] pixels = new byte[784];
            pixels[0] = 255;
            NeuralNetFeedForward.inputLayer.setInputs(new DigitImage(pixels, 0));
            double[] hiddenWeights = NeuralNetFeedForward.hiddenLayer.neurons[0].weights;
            // Only the weight on pixel 0, whose input is 255 / 255 = 1, is kept, at 1, so the
            // hidden neuron's sum is exactly 1.
            Array.Clear(hiddenWeights, 0, hiddenWeights.Length);
            hiddenWeights[0] = 1;
            foreach (OutputNeuron o in NeuralNetFeedForward.outputLayer.neurons)
            {
                o.weights[0] = 1;
            }
            network.train(1, 0);
            // nine outputs each hand on (0 - 1) * 1 through their weight of 1, then lower it to 0.5
            Assert.Equal(0.5, NeuralNetFeedForward.outputLayer.neurons[1].weights[0]);
            // Taken through the old output weights of 1, the hidden error is -9, giving 1 + 0.5 ×
            // -9 = -3.5; through the lowered weights of 0.5 it would be -4.5 and the weight -1.25.
            Assert.Equal(1 + 0.5 * -9, hiddenWeights[0]);
        }

        static string answers(NeuralNetFeedForward network)
        {
            string all = "";
            foreach (DigitImage d in patterns())
            {
                NeuralNetFeedForward.inputLayer.setInputs(d);
                network.activate();
                double confidence;
                // Six decimals of confidence make the string reflect the weights, not just the
                // guesses.
                all += network.answer(out confidence) + " " + confidence.ToString("0.000000") + ", ";
            }
            return all;
        }

        [Fact]
        public void readWeightsGivesAFreshNetworkTheSavedAnswers()
        {
            NeuralNetFeedForward network = new NeuralNetFeedForward(5);
            network.trainDigits(patterns());
            string saved = answers(network);
            string file = Path.GetTempFileName();
            NeuralNetFeedForward.saveWeights(file);

            NeuralNetFeedForward fresh = new NeuralNetFeedForward(5);
            // A new network draws fresh random weights, so its answers differ until the saved ones
            // are read back into the static layers it uses.
            Assert.NotEqual(saved, answers(fresh));
            NeuralNetFeedForward.readWeights(file);
            Assert.Equal(saved, answers(fresh));

            // a value that fails to parse must not leave the file open; the Error box throws where there is no display
            File.WriteAllText(file, "hidden x\r\n");
            Record.Exception(() => NeuralNetFeedForward.readWeights(file));
            // On Windows this write throws if the failed read still holds the file open, which
            // fails the test.
            File.WriteAllText(file, "");
        }

        [Fact]
        public void learningRateDecreasesAfterTheTriggerDownToTheMinimum()
        {
            NeuralNetFeedForward network = new NeuralNetFeedForward(1);
            NeuralNetFeedForward.decreaseRate = true;
            NeuralNetFeedForward.decreaseRateTriggerTotalDigits = 38;
            NeuralNetFeedForward.learningRateIncrement = 0.001;
            // These settings are static, so the finally block restores them for later tests.
            try
            {
                network.trainDigits(patterns());
                Assert.Equal(0.008, network.learningRate, 12);
                network.trainDigits(patterns());
                // After 40 more digits past the trigger, the rate has settled at
                // learningRateMinimum.
                Assert.Equal(NeuralNetFeedForward.learningRateMinimum, network.learningRate);
            }
            finally
            {
                NeuralNetFeedForward.decreaseRate = false;
                NeuralNetFeedForward.decreaseRateTriggerTotalDigits = 20000;
                NeuralNetFeedForward.learningRateIncrement = 0.0000005;
            }
        }

        [Fact]
        public void readsPixelsAndLabelsFromBigEndianIdxFiles()
        {
            string images = Path.GetTempFileName();
            string labels = Path.GetTempFileName();
            // Magic, count 2, rows 1 and columns 3 give 3 bytes per image: 1, 2, 3, then 4, 5, 6.
            File.WriteAllBytes(images, new byte[] { 0, 0, 8, 3, 0, 0, 0, 2, 0, 0, 0, 1, 0, 0, 0, 3, 1, 2, 3, 4, 5, 6 });
            File.WriteAllBytes(labels, new byte[] { 0, 0, 8, 1, 0, 0, 0, 2, 7, 9 });
            List<DigitImage> digits = DigitImage.read(images, labels);
            Assert.Equal(2, digits.Count);
            Assert.Equal(new byte[] { 4, 5, 6 }, digits[1].pixels);
            Assert.Equal(new[] { 7, 9 }, new[] { digits[0].label, digits[1].label });
        }

        [Theory]
        [InlineData(Utils.ActivationType.SIGMOID)]
        [InlineData(Utils.ActivationType.TANH)]
        [InlineData(Utils.ActivationType.RELU)]
        [InlineData(Utils.ActivationType.LEAKYRELU)]
        public void derivativeOfTheSquashedValueIsSquashSlope(Utils.ActivationType type)
        {
            Utils.activationType = type;
            foreach (double x in new[] { -1.5, -0.5, 0.5, 1.5 })
            {
                // Central difference with a step of 1e-6; the points avoid 0, where the ReLU
                // slopes change.
                double slope = (Utils.squash(x + 1e-6) - Utils.squash(x - 1e-6)) / 2e-6;
                // derivative takes the squashed value, not x, yet must equal the slope at x to 6
                // places.
                Assert.Equal(slope, Utils.derivative(Utils.squash(x)), 6);
            }
        }
    }
}
