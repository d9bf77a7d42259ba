using System.Text;

namespace USBCCM
{
    /// <summary>
    /// ASCII encoding for dumps: printable bytes (0x20 to 0x7E) stay, every other byte becomes '.'.
    /// </summary>
    public class PrintableASCIIEncoder : ASCIIEncoding
    {
        /// <summary>
        /// Decodes count bytes from index, with '.' for each byte that is not printable.
        /// </summary>
        public override string GetString(byte[] bytes, int index, int count)
        {
            char[] text = new char[count];

            for (int i = 0; i < count; i++)
            {
                byte b = bytes[index + i];
                text[i] = (b >= 0x20 && b <= 0x7E) ? (char)b : '.';
            }

            return new string(text);
        }
    }
}
