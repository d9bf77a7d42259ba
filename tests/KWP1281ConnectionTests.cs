/*
 * Drives KWP1281Connection through the ftd2xx cable at index 0. It covers opening the cable,
 * waking the module at 5 baud, single commands, the command queue, and the event raised when no
 * answer comes. Each test opens the module, either through Open or by hand, and closes the
 * connection at its end.
 */
using System;
using USBCCM;
using Xunit;

/// <summary>
/// Runs the connection against the cable and module stand-in in stubs/ftd2xx.c; one class, as there is one cable.
/// </summary>
public class KWP1281ConnectionTests
{
    static KWP1281Connection Open()
    {
        KWP1281Connection connection = new KWP1281Connection(0);
        Assert.True(connection.OpenControllerModule(0x46));
        return connection;
    }

    [Fact]
    public void OpensOnlyTheModuleAtItsAddress()
    {
        // FT_Open fails for index 1, so the constructor throws.
        Assert.Throws<ApplicationException>(() => new KWP1281Connection(1));
        KWP1281Connection connection = new KWP1281Connection(0);

        // Address 0x17 does not bring back the sync and key bytes 0x55 0x01 0x8A, so the open
        // fails. The same connection then opens 0x46, and the WSC bytes are taken from the last
        // two data bytes of the final identification block.
        Assert.False(connection.OpenControllerModule(0x17));
        Assert.True(connection.OpenControllerModule(0x46));
        Assert.Equal(0x12, connection.WSC1);
        Assert.Equal(0x34, connection.WSC2);
        connection.Close();
    }

    [Fact]
    public void ModuleAnswersGroupReadingAndUnknownTitle()
    {
        KWP1281Connection connection = Open();
        KWP1281Block answer = connection.SendSingleCommand(new KWP1281Block(0x29, 0, new byte[] { 0x02 }));

        Assert.Equal(0xE7, answer.Title);
        // ReceiveBlock also copies the answer's number into the connection's counter, so the next
        // block sent gets that number plus 1.
        Assert.Equal(0x09, answer.Number);
        Assert.Equal(new byte[] { 1, 2, 2, 2, 2, 4, 3, 2, 6 }, answer.GetData());
        Assert.Equal(0x0A, connection.SendSingleCommand(new KWP1281Block(0x05, 0, null)).Title);
        connection.Close();
    }

    [Fact]
    public void QueueKeepsRepeatBlocksOnly()
    {
        KWP1281Connection connection = Open();
        KWP1281Block reading = new KWP1281Block(0x29, 0, new byte[] { 0x01 });
        reading.Repeat = true;
        connection.AddCommandToQueue(reading);
        connection.AddCommandToQueue(new KWP1281Block(0x09, 0, null));

        // The first run sends both blocks. ExecuteQueue then drops the acknowledge, which has no
        // Repeat, so the next run answers only the reading. After ClearQueue, a run returns no
        // answers.
        KWP1281Block[] answers = connection.ExecuteQueue();
        Assert.Equal(2, answers.Length);
        Assert.Equal(0x09, answers[1].Title);
        Assert.Equal(0xE7, Assert.Single(connection.ExecuteQueue()).Title);
        connection.ClearQueue();
        Assert.Empty(connection.ExecuteQueue());
        connection.Close();
    }

    [Fact]
    public void NoAnswerAfterCloseControllerRaisesNotifyAlive()
    {
        KWP1281Connection connection = Open();
        bool notified = false;
        connection.NotifyAlive += (sender, e) => notified = true;

        // After the end-of-communication block the module stays silent. SendSingleCommand then
        // returns null, resets the host state and raises NotifyAlive.
        connection.CloseController();
        Assert.Null(connection.SendSingleCommand(new KWP1281Block(0x09, 0, null)));
        Assert.True(notified);
        connection.Close();
    }
}
