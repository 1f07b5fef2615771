// Stand-in for the maker's framework class Lanlavik.IC.Common.Imaging.ColorMatrix: a 5 x 5 matrix applied to the colours
// of an image (row vector R, G, B, A, 1 times the matrix), as System.Drawing's colour matrices are.
namespace Lanlavik.IC.Common.Imaging
{
    public class ColorMatrix
    {
        private readonly float[,] _values = new float[5, 5];

        /// <summary>The identity: colours kept as they are.</summary>
        public ColorMatrix()
        {
            for (int i = 0; i < 5; i++)
                _values[i, i] = 1f;
        }

        public float this[int row, int column]
        {
            get => _values[row, column];
            set => _values[row, column] = value;
        }

        /// <summary>Adds that share of full brightness (-1 to 1) to each colour.</summary>
        public static ColorMatrix GetBrightness(float brightness)
        {
            var matrix = new ColorMatrix();
            matrix[4, 0] = brightness;
            matrix[4, 1] = brightness;
            matrix[4, 2] = brightness;
            return matrix;
        }

        /// <summary>Turns the colours into their luminance (grey levels, ITU-R BT.601 weights).</summary>
        public static ColorMatrix GetLuminance()
        {
            var matrix = new ColorMatrix();
            for (int column = 0; column < 3; column++)
            {
                matrix[0, column] = 0.299f;
                matrix[1, column] = 0.587f;
                matrix[2, column] = 0.114f;
            }
            return matrix;
        }

        /// <summary>The matrix applying the left one, then the right one.</summary>
        public static ColorMatrix operator *(ColorMatrix left, ColorMatrix right)
        {
            var result = new ColorMatrix();
            for (int row = 0; row < 5; row++)
            {
                for (int column = 0; column < 5; column++)
                {
                    float sum = 0f;
                    for (int k = 0; k < 5; k++)
                        sum += left[row, k] * right[k, column];
                    result[row, column] = sum;
                }
            }
            return result;
        }
    }
}
