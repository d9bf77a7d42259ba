/*
 * Checks the USBCCM extension methods against fixed inputs: hex and ASCII conversion both ways,
 * the hex dump layout, the left and right ends of a string, and MaxObject.
 */
using System;
using USBCCM;
using Xunit;

public class ExtensionMethodsTests
{
    [Fact]
    public void ConvertsHexAndAscii()
    {
        Assert.Equal("0AFF", new byte[] { 0x0A, 0xFF }.toHex());
        // fromHEX skips a 0x prefix and trailing CR LF, while the odd-length 46A throws
        // ApplicationException.
        Assert.Equal(new byte[] { 0x46, 0xAB }, "0x46AB\r\n".fromHEX());
        Assert.Throws<ApplicationException>(() => "46A".fromHEX());
        Assert.Equal("K-line", "K-line".fromASCII().toASCII());
    }

    [Fact]
    public void FormatsHexDumpWithPaddedLastRow()
    {
        byte[] buff = new byte[20];
        "0123456789ABCDEF".fromASCII().CopyTo(buff, 0);
        new byte[] { 0x00, 0x1F, 0x7F, 0x80 }.CopyTo(buff, 16);

        // Each row has a two-digit row index and eight bytes, then their text, where 0x00, 0x1F,
        // 0x7F and 0x80 show as '.'; the short last row is padded so its text starts in the same
        // column.
        string expected = "00 : 30 31 32 33 34 35 36 37      01234567" + Environment.NewLine
            + "01 : 38 39 41 42 43 44 45 46      89ABCDEF" + Environment.NewLine
            + "02 : 00 1F 7F 80                  ...." + Environment.NewLine;
        Assert.Equal(expected, buff.toFormattedHex());
    }

    [Fact]
    public void TakesStringEndsAndMaxObject()
    {
        Assert.Equal("KW", "KWP1281".Left(2));
        Assert.Equal("281", "KWP1281".Right(3));
        // MaxObject returns the element with the largest key, not the key itself.
        Assert.Equal("bb", new[] { "a", "bb", "c" }.MaxObject(s => s.Length));
        Assert.Throws<InvalidOperationException>(() => new string[0].MaxObject(s => s.Length));
    }
}
