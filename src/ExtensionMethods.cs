using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

namespace USBCCM
{
    /// <summary>
    /// All kind of extensions
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Shared by all dump calls to render printable bytes for the text column.
        /// </summary>
        private static PrintableASCIIEncoder encoder;


        static ExtensionMethods()
        {
            encoder = new PrintableASCIIEncoder();
        }

        public static string Left(this string str, int length) 
        {
            return str.Substring(0, length);
        }

        public static string Right(this string str, int length)    
        { 
            // Throws when length is greater than the string length.
            return str.Substring((str.Length - length), length); 
        }


        /// <summary>   
        /// Returns the object with the maximum selector value
        /// </summary>   
        /// <typeparam name="T"></typeparam>   
        /// <typeparam name="U"></typeparam> 
        /// <param name="source"></param>   
        /// <param name="selector"></param>   
        /// <returns></returns>
        public static T MaxObject<T, U>(this IEnumerable<T> source, Func<T, U> selector) where U: IComparable<U>
        {
            if (source == null) 
                throw new ArgumentNullException("source");
            // The first item seeds the maximum so U needs no known minimum value.
            bool first = true;
            T maxObj = default(T);
            U maxKey = default(U);
            foreach (var item in source)
            {
                if (first)
                {
                    maxObj = item;
                    maxKey = selector(maxObj);
                    first = false;
                }
                else
                {
                    U currentKey = selector(item);

                    // Using >= makes the last of several equal maximum keys win.
                    if (currentKey.CompareTo(maxKey) >= 0)
                    {
                        maxKey = currentKey;
                        maxObj = item;
                    }
                }
            }
            // An empty source is rejected rather than returning default(T), which could not be
            // told apart from a real result.
            if (first) throw new InvalidOperationException("Sequence is empty.");
            return maxObj;
        }

        /// <summary>
        /// Converts the string input into a nothing fancy byte[] from a string of hexnumbers with or w/o 0x or w/o separation
        /// </summary>
        /// <param name="hexstr">A string containing hexnumbers in ASCII</param>
        /// <returns>A raw HEX byte[]</returns>
        public static byte[] fromHEX(this string hexstr)
        {
            if (null == hexstr)
            {
                return null;
            }

            // Only a lowercase "0x" prefix is stripped, and only once at the start; separators
            // between bytes are not removed.
            if (hexstr.StartsWith("0x"))
            {
                hexstr = hexstr.Remove(0, 2);
            }

            // Trailing CR and LF are trimmed so that a line read with its terminator still has an
            // even length.
            hexstr = hexstr.TrimEnd(new char[] { '\x0d', '\x0A' });

            // Odd length is rejected before parsing; an odd digit count has no byte split.
            if (0 != (hexstr.Length % 2))
            {
                throw new ApplicationException ("HEX string invalid");
            }

            byte[] ret = new byte[hexstr.Length / 2];

            for (int i = 0; i < hexstr.Length; i += 2)
            {
                // Any pair that is not two hex digits makes byte.Parse throw.
                ret[i / 2] = byte.Parse(hexstr.Substring(i, 2), NumberStyles.HexNumber);
            }

            return ret;
        }

        /// <summary>
        /// Converts the string input into a nothing fancy byte[] from ASCII to HEX raw
        /// </summary>
        /// <param name="ascstr">A string containing ASCII codes</param>
        /// <returns>A raw HEX byte[]</returns>
        public static byte[] fromASCII(this string ascstr)
        {
            return Encoding.ASCII.GetBytes(ascstr);
        }

        /// <summary>
        /// Converts x to ASCII codes
        /// </summary>
        /// <param name="buff"></param>
        /// <returns></returns>
        public static string toASCII(this byte[] buff)
        {
            return Encoding.ASCII.GetString(buff);
        }


        /// <summary>
        /// Converts a X byte[] into a X character hex-string
        /// </summary>
        /// <param name="arr">The raw HEX byte[]</param>
        /// <returns>ASCII for the corresponding HEX</returns>
        public static string toHex(this byte[] arr)
        {
            string ret = String.Empty;

            if (null == arr)
            {
                return null;
            }

            for (int i = 0; i < arr.Length; i++)
            {
                // Two uppercase digits per byte, e.g. {0x0A, 0xFF} gives "0AFF".
                ret += arr[i].ToString("X2");
            }

            return ret;
        }

        /// <summary>
        /// Converts a X byte[] into a X character hex string with line-breaks ready for a console - 8 bytes hex values per line + ascii equivalent if printable
        /// </summary>
        /// <param name="buff"></param>
        /// <returns></returns>
        public static string toFormattedHex(this byte[] buff)
        {
            return toFormattedHex(buff, 0);
        }

        /// <summary>
        /// Converts a X byte[] into a X character hex string with line-breaks ready for a console - 8 bytes hex values per line + ascii equivalent if printable
        /// </summary>
        /// <param name="buff"></param>
        /// <returns></returns>
        public static string toFormattedHex(this byte[] buff,int indentLevel)
        {
            string sBuff = String.Empty;
            string padding = new string('\t', indentLevel);

            string[][] buffs = new String[2][];
            // Row count is the ceiling of Length/8, e.g. 20 bytes give 2 full rows plus 1 partial
            // row, so 3.
            buffs[0] = new String[buff.Length / 8 + (buff.Length % 8 == 0 ? 0 : 1)];
            buffs[1] = new String[buff.Length / 8 + (buff.Length % 8 == 0 ? 0 : 1)];


            for (int j = 0; j < buff.Length; j++)
            {
                sBuff += buff[j].ToString("X2");

                if (((j + 1) % 8) == 0)
                {
                    buffs[0][j / 8] = sBuff;
                    // Each full row is completed at j%8==7, so its eight bytes start at j-7.
                    buffs[1][j / 8] = encoder.GetString(buff, j - 7, 8);

                    sBuff = String.Empty;
                }
                else
                {
                    // The trailing space left after a partial row is kept, so PadRight pads from
                    // that length.
                    sBuff += " ";
                }
            }

            if (0 != (buff.Length % 8))
            {
                // Length/8 is the index of the partial row, e.g. 20/8 = 2.
                buffs[0][buff.Length / 8] = sBuff.PadRight(23);
                buffs[1][buff.Length / 8] = encoder.GetString(buff, buff.Length - (buff.Length % 8), buff.Length % 8);
            }

            sBuff = String.Empty;

            for (int j = 0; j < buffs[0].Length; j++)
            {
                // Row numbers use D2 and count rows, not byte offsets; row 3 covers bytes 24 to
                // 31.
                sBuff += String.Format("{0}{1:D2} : {2}      {3}{4}", padding, j, buffs[0][j], buffs[1][j], Environment.NewLine);
            }

            return sBuff;
        }

    }
}
