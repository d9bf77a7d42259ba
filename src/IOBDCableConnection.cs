using System;

namespace USBCCM
{
    /// <summary>
    /// High-Level Interface to a ECU comm-interface - SPI, K-K, TDO1, TD02
    /// </summary>
    public interface IOBDCableConnection
    {
        /// <summary>
        /// Add another block to be handled by the automated one-shot execution or a continous listener loop
        /// </summary>
        /// <param name="block"></param>
        void AddCommandToQueue(KWP1281Block block);

        
        /// <summary>
        /// Execute one-shot commands in the queue, then flush the commands
        /// </summary>
        KWP1281Block[] ExecuteQueue();


        /// <summary>
        /// Discards queued blocks without sending them.
        /// </summary>
        void ClearQueue();


        /// <summary>
        /// Sends one block outside the queue and returns the reply.
        /// </summary>
        KWP1281Block SendSingleCommand(KWP1281Block block);


        /// <summary>
        /// Open a Module and handle acknowledgement
        /// </summary>
        bool OpenControllerModule(byte ControllerID);


        /// <summary>
        /// Close a selected controller - K-Line only
        /// </summary>
        void CloseController();


        /// <summary>
        /// Ask cable-driver dll to cease comms, clear buffers and shut down
        /// </summary>
        void Close();


        /// <summary>
        /// Last received WSC byte 1
        /// </summary>
        byte WSC1 { get; }

        /// <summary>
        /// Last received WSC byte 2
        /// </summary>
        byte WSC2 { get; }

        /// <summary>
        /// Requests that an ongoing exchange stop.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Event fired when the VAG cable gets no communication-success with the ECU over an amount of time, so software can handle the situation
        /// </summary>
        event EventHandler NotifyAlive;
    }
}
