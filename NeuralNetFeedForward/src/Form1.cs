/*
 * Windows Forms window that drives the digit network. It builds a network with the chosen hidden
 * neuron count and loads the MNIST training or test set from the folder box the first time that
 * set is needed. It then trains or tests using the activation chosen in the list. Every button
 * goes through one wrapper that shows any thrown exception in an Error box, and weights are saved
 * and read through static methods of the network class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using digitImages;

namespace NeuralNetFeedForward
{
    class Form1 : Form
    {
        TextBox folder = new TextBox { Text = Directory.GetCurrentDirectory(), Width = 480 };
        NumericUpDown hiddenNeurons = new NumericUpDown { Minimum = 1, Maximum = 1000, Value = 30 };
        ComboBox activation = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        TextBox weightsFile = new TextBox { Text = "weights.txt", Width = 200 };
        TextBox output = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Width = 580, Height = 300 };
        NeuralNetFeedForward network;
        /// <summary>
        /// Both sets are read on first use and then kept, so a later change to the folder box only
        /// affects a set not yet loaded.
        /// </summary>
        List<DigitImage> trainingDigits;
        List<DigitImage> testDigits;

        public Form1()
        {
            Text = "Neural net feed forward";
            Width = 620;
            Height = 460;
            // Enum values go into the list as boxed objects, so SelectedItem can be cast straight
            // back to the enum in train and test.
            foreach (object type in Enum.GetValues(typeof(NeuralNetFeedForward.ActivationType)))
            {
                activation.Items.Add(type);
            }
            activation.SelectedItem = NeuralNetFeedForward.ActivationType.LEAKYRELU;
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            panel.Controls.AddRange(new Control[] {
                label("MNIST folder"), folder,
                label("Hidden neurons"), hiddenNeurons, button("New network", newNetwork), activation,
                button("Train", train), button("Test", test),
                label("Weights file"), weightsFile,
                button("Save weights", () => NeuralNetFeedForward.saveWeights(weightsFile.Text)),
                button("Read weights", () => NeuralNetFeedForward.readWeights(weightsFile.Text)),
                output });
            Controls.Add(panel);
            // Built here so a network exists before any Train or Test click.
            newNetwork();
        }

        static Label label(string text)
        {
            return new Label { Text = text, AutoSize = true };
        }

        static Button button(string text, Action click)
        {
            Button b = new Button { Text = text, AutoSize = true };
            // Any exception from the action, such as a missing MNIST file or an unreadable weights
            // file, lands here and is shown instead of escaping the click handler.
            b.Click += (sender, e) =>
            {
                try
                {
                    click();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error");
                }
            };
            return b;
        }

        void newNetwork()
        {
            network = new NeuralNetFeedForward((int)hiddenNeurons.Value);
            output.Text = "New network with " + network.nFirstHiddenLayerNeurons + " hidden neurons";
        }

        List<DigitImage> read(string set)
        {
            // For the set "train" this opens train-images-idx3-ubyte and train-labels-idx1-ubyte
            // in the folder box's directory.
            return DigitImage.read(Path.Combine(folder.Text, set + "-images-idx3-ubyte"), Path.Combine(folder.Text, set + "-labels-idx1-ubyte"));
        }

        void train()
        {
            if (trainingDigits == null)
            {
                trainingDigits = read("train");
            }
            // The list is read again on each click, so the activation can change between passes
            // without building a new network.
            network.activationType = (NeuralNetFeedForward.ActivationType)activation.SelectedItem;
            network.trainDigits(trainingDigits);
            output.Text = "Trained " + network.digitsTrained + " digits, learning rate " + network.learningRate;
        }

        void test()
        {
            if (testDigits == null)
            {
                testDigits = read("t10k");
            }
            network.activationType = (NeuralNetFeedForward.ActivationType)activation.SelectedItem;
            int right = network.testDigits(testDigits);
            // For example 9700 right of 10000 shows 97.00%; an empty set gives 0/0 in double
            // arithmetic and shows NaN.
            List<string> lines = new List<string> { right + " of " + testDigits.Count + " right (" + (100.0 * right / testDigits.Count).ToString("0.00") + "%)" };
            foreach (inferenceError e in network.errors)
            {
                lines.Add("expected " + e.expected + ", guessed " + e.guessed + ", confidence " + e.confidence.ToString("0.000") + ", index " + e.n);
            }
            output.Lines = lines.ToArray();
        }
    }
}
