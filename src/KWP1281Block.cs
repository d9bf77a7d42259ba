using System;

namespace USBCCM
{
    /// <summary>
    /// A KWP-communications block 
    /// </summary>
    /// <remarks>Corresponds to a VAG-style KWP1281 data block structure</remarks>
    public class KWP1281Block
    {
        byte[] _Block;
        byte _dataOffset;
        bool _Repeat;

        public byte GetAt(int i)
        {
            return _Block[i];
        }

        public bool HasData
        {
            // True when the block's Length (header plus data) counts any data bytes.
            get { return Length > 3; }
        }

        /// <summary>
        /// Gets the data assigned to this block
        /// </summary>
        /// <returns>shorted byte-Array with matching data</returns>
        public byte[] GetData()
        {
            if (Length > 3)
            {
                // Data runs from index 3 for the Length - 3 data bytes.
                byte[] dat = new byte[Length - 3];
                Array.Copy(_Block, 3, dat, 0, Length - 3);
                return dat;
            }

            return new byte[0];
        }


        public bool Repeat
        {
            get { return _Repeat; }
            set { _Repeat = value; }
        }

        /// <summary>
        /// Gets the block-number of this block
        /// </summary>
        public byte Number
        {
            get { return _Block[1]; }
            set { _Block[1] = value; }

        }

        /// <summary>
        /// Gets the block-title of this block
        /// </summary>
        public byte Title
        {
            get { return _Block[2]; }
            set { _Block[2] = value; }

        }

        /// <summary>
        /// Gets the block-length of this block
        /// </summary>
        public byte Length
        {
            // Layout is index 0 Length, 1 Number, 2 Title, then data.
            get { return _Block[0]; }
            set { _Block[0] = value; }

        }

        public void AppendData(byte[] Data)
        {
            for (int i = 0; i < Data.Length; i++)
            {
                // Appending writes after the data and advances the offset, which ToString uses as
                // the end; past index 254 it throws.
                _Block[_dataOffset++] = Data[i];
            }
        }

        public void AppendData(byte Data)
        {
            _Block[_dataOffset++] = Data;
        }


        public byte GetDataAt(byte Offset)
        {
            // Offset is relative to the data, so 0 reads index 3.
            return _Block[Offset + 3];
        }


        /// <summary>
        /// Constructs a KWP-Block with given data. new Byte[]{0}is interpreted as Data
        /// </summary>
        /// <param name="Title">Block-Title</param>
        /// <param name="Number">ID/Counter-Number</param>
        /// <param name="Data">The data itself</param>
        public KWP1281Block(byte Title, byte Number, byte[] Data)
        {
            // The buffer is fixed at 255 bytes, which is the largest count the one-byte Length
            // field can hold.
            _Block = new byte[255];
            _dataOffset = 3;

            if (Data != null)
            {
                for (int i = 0; i < Data.Length; i++)
                {
                    _Block[_dataOffset++] = Data[i];
                }
            }

            _Block[2] = Title;
            // Length counts the three header bytes plus the data, e.g. 4 data bytes give 7; it is
            // not updated by AppendData.
            _Block[0] = (byte)((null == Data) ? 3 : Data.Length + 3);
            _Block[1] = Number;
            _Repeat = false;
        }
        public KWP1281Block()
        {
            _Block = new byte[255];
            _dataOffset = 3;
            _Repeat = false;
        }

        public override string ToString()
        {
            // Only the bytes that were written are printed, up to the append offset.
            string ret = String.Format("L={0} N={1} C={2} D=", Length.ToString("X2"), Number.ToString("X2"), Title.ToString("X2"));

            for (int i = 3; i < _dataOffset; i++)
            {
                ret += _Block[i].ToString("X2");
            }

            return ret;
        }
    }
}
