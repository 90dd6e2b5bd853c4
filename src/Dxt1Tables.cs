/*
 * Lookup tables for single-colour DXT1 blocks. For every 8-bit value, an entry holds the two
 * endpoints (X the first, Y the second) whose colour two thirds of the way from Y to X comes
 * closest to that value, once each endpoint is expanded to 8 bits by bit replication. Match5Table
 * uses 5-bit endpoints (red and blue), Match6Table 6-bit endpoints (green). Both are computed when
 * the class is first used.
 */
using System;

public static class Dxt1Tables
{
    public struct Byte2
    {
        public byte X;
        public byte Y;
    }

    private const int TableSize = 256;

    public static readonly Byte2[] Match5Table = BuildMatchTable(5);
    public static readonly Byte2[] Match6Table = BuildMatchTable(6);

    /// <summary>
    /// Replicates the top bits into the low ones: the 5-bit 31 becomes 255 and 16 becomes 132.
    /// </summary>
    private static int Expand(int value, int bits)
    {
        return (value << (8 - bits)) | (value >> (2 * bits - 8));
    }

    private static Byte2[] BuildMatchTable(int bits)
    {
        var table = new Byte2[TableSize];
        var endpointCount = 1 << bits;
        for (var value = 0; value < TableSize; value++)
        {
            // The error is kept times three, |2X + Y - 3v|, so it stays an exact integer.
            var bestError = int.MaxValue;
            var bestSpread = int.MaxValue;
            for (var x = 0; x < endpointCount; x++)
            {
                for (var y = 0; y < endpointCount; y++)
                {
                    var error = Math.Abs(2 * Expand(x, bits) + Expand(y, bits) - 3 * value);
                    var spread = Math.Abs(x - y);
                    if (error < bestError || (error == bestError && spread < bestSpread))
                    {
                        bestError = error;
                        bestSpread = spread;
                        table[value] = new Byte2 { X = (byte)x, Y = (byte)y };
                    }
                }
            }
        }

        return table;
    }
}
