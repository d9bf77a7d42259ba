/*
 * Checks that KWP1281Block counts its three header bytes in Length, and that GetData, GetDataAt
 * and HasData see only the bytes after the title.
 */
using USBCCM;
using Xunit;

public class KWP1281BlockTests
{
    [Fact]
    public void BlockWithDataGivesItsOwnData()
    {
        KWP1281Block block = new KWP1281Block(0x29, 0x08, new byte[] { 0x01 });

        // One data byte plus length, number and title gives 4.
        Assert.Equal(4, block.Length);
        Assert.Equal(0x08, block.Number);
        Assert.Equal(0x29, block.Title);
        Assert.Equal(new byte[] { 0x01 }, block.GetData());
        Assert.True(block.HasData);
        Assert.False(new KWP1281Block(0x09, 0x02, null).HasData);
        Assert.Equal("L=04 N=08 C=29 D=01", block.ToString());
    }

    [Fact]
    public void AppendDataFillsAfterTheHeader()
    {
        KWP1281Block block = new KWP1281Block();
        // Length is set by hand: 5 is 3 header bytes plus the two data bytes appended below.
        block.Length = 5;
        block.Title = 0xE7;
        block.AppendData(new byte[] { 0x01 });
        block.AppendData(0x02);

        Assert.Equal(new byte[] { 0x01, 0x02 }, block.GetData());
        Assert.Equal(0x02, block.GetDataAt(1));
        Assert.Equal("L=05 N=00 C=E7 D=0102", block.ToString());
    }
}
