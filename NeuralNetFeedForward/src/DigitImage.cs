using System.Collections.Generic;
using System.IO;

namespace digitImages
{
    class DigitImage
    {
        public byte[] pixels;
        public int label;

        public DigitImage(byte[] PIXELS, int LABEL)
        {
            pixels = PIXELS;
            label = LABEL;
        }

        /// <summary>
        /// Reads a pair of MNIST IDX files: the images (magic, count, rows, columns, then a byte a
        /// pixel) and their labels (magic, count, then a byte a label). Their ints are big-endian.
        /// </summary>
        public static List<DigitImage> read(string imagesFile, string labelsFile)
        {
            List<DigitImage> digits = new List<DigitImage>();
            using (BinaryReader images = new BinaryReader(File.OpenRead(imagesFile)))
            using (BinaryReader labels = new BinaryReader(File.OpenRead(labelsFile)))
            {
                readInt(images);
                int count = readInt(images);
                int size = readInt(images) * readInt(images);
                readInt(labels);
                readInt(labels);
                for (int n = 0; n < count; ++n)
                {
                    digits.Add(new DigitImage(images.ReadBytes(size), labels.ReadByte()));
                }
            }
            return digits;
        }

        static int readInt(BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(4);
            return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
        }
    }
}
