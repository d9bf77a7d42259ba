using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace USBCCM
{
    /// <summary>
    /// KWP1281 over an FTDI K-line cable, driven through FTDI's D2XX driver (ftd2xx)
    /// </summary>
    public class KWP1281Connection : IOBDCableConnection
    {
        [DllImport("ftd2xx")] static extern uint FT_Open(int deviceNumber, out IntPtr handle);
        [DllImport("ftd2xx")] static extern uint FT_SetBaudRate(IntPtr handle, uint baud);
        [DllImport("ftd2xx")] static extern uint FT_SetTimeouts(IntPtr handle, uint readMs, uint writeMs);
        [DllImport("ftd2xx")] static extern uint FT_SetBreakOn(IntPtr handle);
        [DllImport("ftd2xx")] static extern uint FT_SetBreakOff(IntPtr handle);
        [DllImport("ftd2xx")] static extern uint FT_Write(IntPtr handle, byte[] buffer, uint count, out uint written);
        [DllImport("ftd2xx")] static extern uint FT_Read(IntPtr handle, byte[] buffer, uint count, out uint read);
        [DllImport("ftd2xx")] static extern uint FT_Purge(IntPtr handle, uint mask);
        [DllImport("ftd2xx")] static extern uint FT_Close(IntPtr handle);

        IntPtr _Handle;
        HostState _State;
        byte _Counter;
        byte _WSC1;
        byte _WSC2;
        volatile bool _Cancel;
        List<KWP1281Block> _Queue = new List<KWP1281Block>();

        /// <summary>
        /// Opens the cable with the given index at 10400 baud
        /// </summary>
        public KWP1281Connection(int deviceIndex)
        {
            if (0 != FT_Open(deviceIndex, out _Handle))
            {
                throw new ApplicationException(String.Format("Cable {0} could not be opened", deviceIndex));
            }

            FT_SetBaudRate(_Handle, 10400);
            FT_SetTimeouts(_Handle, 1000, 1000);
            _State = HostState.DEVICE;
        }

        /// <summary>
        /// Last received WSC byte 1
        /// </summary>
        public byte WSC1
        {
            get { return _WSC1; }
        }

        /// <summary>
        /// Last received WSC byte 2
        /// </summary>
        public byte WSC2
        {
            get { return _WSC2; }
        }

        /// <summary>
        /// Event fired when the module gives no answer in time
        /// </summary>
        public event EventHandler NotifyAlive;

        /// <summary>
        /// Queues a block for ExecuteQueue; a block with Repeat set stays queued after it
        /// </summary>
        public void AddCommandToQueue(KWP1281Block block)
        {
            _Queue.Add(block);
        }

        /// <summary>
        /// Sends the queued blocks in order and returns their answers, stopping at the first one
        /// without an answer or at Cancel; then drops the blocks without Repeat
        /// </summary>
        public KWP1281Block[] ExecuteQueue()
        {
            List<KWP1281Block> answers = new List<KWP1281Block>();
            _Cancel = false;

            foreach (KWP1281Block block in _Queue)
            {
                KWP1281Block answer = _Cancel ? null : SendSingleCommand(block);

                if (null == answer)
                {
                    break;
                }

                answers.Add(answer);
            }

            _Queue.RemoveAll(b => !b.Repeat);
            return answers.ToArray();
        }

        /// <summary>
        /// Discards queued blocks without sending them.
        /// </summary>
        public void ClearQueue()
        {
            _Queue.Clear();
        }

        /// <summary>
        /// Requests that an ongoing ExecuteQueue stop before its next block.
        /// </summary>
        public void Cancel()
        {
            _Cancel = true;
        }

        /// <summary>
        /// Sends one block with the next counter and returns the module's answer, or null when
        /// none came in time
        /// </summary>
        public KWP1281Block SendSingleCommand(KWP1281Block block)
        {
            KWP1281Block answer = SendBlock(block) ? ReceiveBlock() : null;

            if (null == answer)
            {
                _State = HostState.DEVICE;
                NotifyAlive?.Invoke(this, EventArgs.Empty);
            }

            return answer;
        }

        /// <summary>
        /// Sends the address at 5 baud, takes the sync and key bytes and acknowledges the
        /// identification blocks up to the module's own acknowledge
        /// </summary>
        public bool OpenControllerModule(byte ControllerID)
        {
            int address = ControllerID & 0x7F;
            int ones = 0;

            for (int i = 0; i < 7; i++)
            {
                ones += (address >> i) & 1;
            }

            if (0 == ones % 2)
            {
                address |= 0x80;
            }

            FT_Purge(_Handle, 1);
            FT_SetBreakOn(_Handle);
            Thread.Sleep(200);

            for (int i = 0; i < 9; i++)
            {
                // Eight bits LSB first, then the stop bit, which is always 1.
                if (0 != ((address | 0x100) >> i & 1))
                {
                    FT_SetBreakOff(_Handle);
                }
                else
                {
                    FT_SetBreakOn(_Handle);
                }

                Thread.Sleep(200);
            }

            if (0x55 != ReadByte() || 0x01 != ReadByte() || 0x8A != ReadByte())
            {
                return false;
            }

            Thread.Sleep(25);

            if (!WriteByte(0x75))
            {
                return false;
            }

            KWP1281Block block = ReceiveBlock();

            while (null != block && 0xF6 == block.Title)
            {
                byte[] data = block.GetData();

                if (data.Length >= 2)
                {
                    _WSC1 = data[data.Length - 2];
                    _WSC2 = data[data.Length - 1];
                }

                block = SendSingleCommand(new KWP1281Block(0x09, 0, null));
            }

            if (null == block || 0x09 != block.Title)
            {
                return false;
            }

            _State = HostState.MODULE;
            return true;
        }

        /// <summary>
        /// Sends the end-of-communication block, which gets no answer
        /// </summary>
        public void CloseController()
        {
            SendBlock(new KWP1281Block(0x06, 0, null));
            _State = HostState.DEVICE;
        }

        /// <summary>
        /// Closes an open module, purges both buffers and closes the cable
        /// </summary>
        public void Close()
        {
            if (HostState.MODULE == _State)
            {
                CloseController();
            }

            FT_Purge(_Handle, 3);
            FT_Close(_Handle);
        }

        int ReadByte()
        {
            byte[] buffer = new byte[1];
            uint read;

            if (0 != FT_Read(_Handle, buffer, 1, out read) || 1 != read)
            {
                return -1;
            }

            return buffer[0];
        }

        bool WriteByte(byte value)
        {
            uint written;

            // The K-line gives every written byte back; its echo is dropped here.
            return 0 == FT_Write(_Handle, new byte[] { value }, 1, out written) && value == ReadByte();
        }

        bool SendBlock(KWP1281Block block)
        {
            block.Number = ++_Counter;

            for (int i = 0; i < block.Length; i++)
            {
                byte value = block.GetAt(i);

                if (!WriteByte(value) || (byte)~value != ReadByte())
                {
                    return false;
                }
            }

            return WriteByte(0x03);
        }

        KWP1281Block ReceiveBlock()
        {
            KWP1281Block block = new KWP1281Block();
            KWPState state = KWPState.LENGTH;
            int count = 0;
            int value;

            while (0 <= (value = ReadByte()))
            {
                if (KWPState.EOT == state)
                {
                    _Counter = block.Number;
                    return (0x03 == value) ? block : null;
                }

                if (!WriteByte((byte)~value))
                {
                    return null;
                }

                switch (state)
                {
                    case KWPState.LENGTH:
                        block.Length = (byte)value;
                        break;
                    case KWPState.NUMBER:
                        block.Number = (byte)value;
                        break;
                    case KWPState.TITLE:
                        block.Title = (byte)value;
                        break;
                    default:
                        block.AppendData((byte)value);
                        break;
                }

                // The steps follow the block order; DATA lasts for Length - 3 bytes.
                if (KWPState.DATA != state || ++count == block.Length - 3)
                {
                    state = (KWPState.TITLE == state && 3 == block.Length) ? KWPState.EOT : state + 1;
                }
            }

            return null;
        }
    }
}
