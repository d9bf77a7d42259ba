/*
 * Opens the module at the hex address from the arguments, reads each group once with
 * SendSingleCommand and prints the answer and its hex dump, then queues those readings and one
 * title 0x09 block and runs the queue twice before closing the module and the cable.
 */
using System;
using USBCCM;

// Arguments in hex: the module address, then the groups to read (default 46 01).
byte address = (args.Length > 0 ? args[0] : "46").fromHEX()[0];
string[] groups = args.Length > 1 ? args[1..] : new string[] { "01" };

KWP1281Connection connection = new KWP1281Connection(0);
bool opened = connection.OpenControllerModule(address);
Console.WriteLine(String.Format("Module {0:X2} opened: {1}, WSC {2:X2} {3:X2}", address, opened, connection.WSC1, connection.WSC2));

if (opened)
{
    foreach (string group in groups)
    {
        KWP1281Block reading = new KWP1281Block(0x29, 0, group.fromHEX());
        KWP1281Block answer = connection.SendSingleCommand(reading);
        Console.WriteLine(answer.ToString());
        Console.Write(answer.GetData().toFormattedHex(1));

        // Repeat keeps this block queued after ExecuteQueue, but the 0x09 block added below lacks
        // it, so run 2 gets one answer fewer than run 1.
        reading.Repeat = true;
        connection.AddCommandToQueue(reading);
    }

    connection.AddCommandToQueue(new KWP1281Block(0x09, 0, null));

    for (int run = 1; run <= 2; run++)
    {
        Console.WriteLine(String.Format("Queue run {0}: {1} answers", run, connection.ExecuteQueue().Length));
    }

    connection.ClearQueue();
    connection.CloseController();
}

connection.Close();
