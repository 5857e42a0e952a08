using System;
using System.Security.Cryptography;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace LizardFunctions
{
    /// <summary>
    /// Summary description for KeyGen.
    /// </summary>
    public class KeyGen
    {
        /// <summary>
        /// Not used by the methods shown here, which draw from RandomNumberGenerator instead.
        /// </summary>
        public static Random RandomClass = new Random();

        //Method name: GetRandomNumber
        //Overall Description
        //This method generates a random number for license key generation.
        public static int GetRandomNumber(int intHighestNumber)
        {
            int intRandomNumber;

            // The upper bound is exclusive: GetRandomNumber(10) returns 0 to 9. A negative bound
            // throws ArgumentOutOfRangeException.
            intRandomNumber = NextSecureInt(0, intHighestNumber);

            return intRandomNumber;
        }

        //Method name: GetRandomLetter
        //Overall Description
        //This method generates a random letter for license key generation.
        public static string GetRandomLetter(int size, bool lowerCase)
        {
            int intValue;
            string strCharacter = "";

            for (int x = 0; x < size; x++)
            {
                // Character codes are drawn from 97 up to, but not including, 122.
                intValue = NextSecureInt(97, 122);

                strCharacter = strCharacter + Convert.ToChar(intValue);
            }

            if (lowerCase)
            {
                // The letters are already lower-case, so only the upper-case branch changes them.
                return strCharacter.ToLower();
            }
            else
            {
                return strCharacter.ToUpper();
            }
        }

        /// <summary>
        /// Returns a uniform value in [minValue, maxValue). Equal bounds return minValue without
        /// drawing.
        /// </summary>
        private static int NextSecureInt(int minValue, int maxValue)
        {
            if (minValue > maxValue)
            {
                throw new ArgumentOutOfRangeException("minValue");
            }
            // Computed in long, so spans wider than int.MaxValue do not overflow. For example,
            // int.MinValue to int.MaxValue gives 4294967295.
            ulong range = (ulong)((long)maxValue - minValue);
            if (range == 0)
            {
                return minValue;
            }
            ulong full = 1UL << 32;
            // Draws at or above limit are thrown away so that every remainder is equally likely.
            // For range 10: 2^32 % 10 = 6, so limit = 4294967290.
            ulong limit = full - (full % range);
            // A new generator is made on each call and is not disposed.
            RandomNumberGenerator rng = RandomNumberGenerator.Create();
            byte[] buffer = new byte[4];
            ulong value;
            do
            {
                rng.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);
            // The result stays below maxValue, so the cast back to int cannot overflow.
            return (int)(minValue + (long)(value % range));
        }

        /// <summary>
        /// This method generates random string with alpha-numeric
        /// </summary>
        /// <returns></returns>
        public static string getRandomAlphaNumeric()
        {
            // GetNonZeroBytes makes sure no byte is 0. The output length still varies from 3 to 9
            // characters.
            RandomNumberGenerator random = RandomNumberGenerator.Create();
            byte[] b = new byte[3];
            random.GetNonZeroBytes(b);
            String result = "";
            string add = "";

            for (int i = 0; i <= b.Length - 1; ++i)
            {
                int code = b[i];

                // Printable ASCII from 33 to 126 is used as a character. Any other byte is written
                // as its decimal digits, so the result can contain punctuation and digits as well
                // as letters.
                if (code > 32 & code < 127)
                    add = Convert.ToChar(code).ToString();
                else
                    add = code.ToString();

                result += add;
            }
            return result;
        }

        /// <summary>
        /// A 1x1 bitmap only provides a Graphics for measuring. The real bitmap is then sized to
        /// the text. The Graphics objects, the measuring bitmap, font and brush are disposed here;
        /// the caller owns the returned bitmap.
        /// </summary>
        public static Bitmap generateImage(string sTextToImg)
        {
            PixelFormat pFormat = PixelFormat.Format32bppArgb;
            Bitmap bm = new Bitmap(1, 1, pFormat);

            // If no font named "Trebuchets" is installed, GDI+ substitutes another family, so
            // measured sizes depend on the machine.
            Font font = new Font("Trebuchets", 14);
            Graphics g = Graphics.FromImage(bm);

            float fheight;
            float fWidth;

            SizeF stringSize = g.MeasureString(sTextToImg, font);
            fWidth = stringSize.Width;
            // Width and height are truncated to whole pixels, so a fractional edge of the text can
            // be cut off. Empty text measures to zero width, and a zero-width Bitmap throws.
            fheight = (int)g.MeasureString(sTextToImg, font).Height;
            // The measuring Graphics and bitmap are released before the real bitmap is made.
            g.Dispose();
            bm.Dispose();
            bm = new Bitmap((int)fWidth, (int)fheight, pFormat);

            g = Graphics.FromImage(bm);
            // The background is solid white, so the alpha channel of the 32bpp format stays
            // opaque.
            g.Clear(Color.White);

            g.TextRenderingHint = TextRenderingHint.AntiAlias;
            using (SolidBrush brush = new SolidBrush(Color.Red))
                g.DrawString(sTextToImg, font, brush, 0, 0);
            g.Flush();
            g.Dispose();
            font.Dispose();
            return bm;
        }

        /// <summary>
        /// /Texst to Image Conversion.
        /// </summary>
        /// <param name="sTextToImg">Text to Image</param>
        /// <param name="FontType">The type of font</param>
        /// <param name="FontSize">The pixel size of the text</param>
        /// <returns>The bitmap converted from the text</returns>
        public static Bitmap generateImage(string sTextToImg, string FontType, int FontSize)
        {
            // Same as the one-argument version, but with a named family and a size in pixels
            // rather than points.
            PixelFormat pFormat = PixelFormat.Format32bppArgb;
            Bitmap bm = new Bitmap(1, 1, pFormat);

            // FontFamily throws ArgumentException for a family name that is not installed.
            FontFamily ff = new FontFamily(FontType);
            Font font = new Font(ff, FontSize, FontStyle.Regular, GraphicsUnit.Pixel);
            Graphics g = Graphics.FromImage(bm);

            float fheight;
            float fWidth;

            SizeF stringSize = g.MeasureString(sTextToImg, font);
            fWidth = stringSize.Width;
            fheight = (int)g.MeasureString(sTextToImg, font).Height;
            // The measuring Graphics and bitmap are released before the real bitmap is made.
            g.Dispose();
            bm.Dispose();
            bm = new Bitmap((int)fWidth, (int)fheight, pFormat);

            g = Graphics.FromImage(bm);
            g.Clear(Color.White);

            g.TextRenderingHint = TextRenderingHint.AntiAlias;
            using (SolidBrush brush = new SolidBrush(Color.Red))
                g.DrawString(sTextToImg, font, brush, 0, 0);
            g.Flush();
            g.Dispose();
            font.Dispose();
            ff.Dispose();
            return bm;
        }

        /// <summary>
        /// Texst to Image Conversion.
        /// </summary>
        /// <param name="sTextToImg">Input Text string</param>
        /// <param name="FontType">Type of Font to be used</param>
        /// <param name="FontSize">Font Size in Pixel</param>
        /// <param name="FontColor">System.Drawing.Color type Font Color</param>
        /// <returns></returns>
        public static Bitmap generateImage(string sTextToImg, string FontType, int FontSize, Color FontColor)
        {
            // Same as above, with the text colour chosen by the caller. The background is still
            // white.
            PixelFormat pFormat = PixelFormat.Format32bppArgb;
            Bitmap bm = new Bitmap(1, 1, pFormat);

            FontFamily ff = new FontFamily(FontType);
            Font font = new Font(ff, FontSize, FontStyle.Regular, GraphicsUnit.Pixel);
            Graphics g = Graphics.FromImage(bm);

            float fheight;
            float fWidth;

            SizeF stringSize = g.MeasureString(sTextToImg, font);
            fWidth = stringSize.Width;
            fheight = (int)g.MeasureString(sTextToImg, font).Height;
            // The measuring Graphics and bitmap are released before the real bitmap is made.
            g.Dispose();
            bm.Dispose();
            bm = new Bitmap((int)fWidth, (int)fheight, pFormat);

            g = Graphics.FromImage(bm);
            g.Clear(Color.White);

            g.TextRenderingHint = TextRenderingHint.AntiAlias;
            using (SolidBrush brush = new SolidBrush(FontColor))
                g.DrawString(sTextToImg, font, brush, 0, 0);
            g.Flush();
            g.Dispose();
            font.Dispose();
            ff.Dispose();
            return bm;
        }
    }
}
