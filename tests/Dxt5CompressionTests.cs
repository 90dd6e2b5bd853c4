/*
 * Drives Dxt5Compressor against a CommandBuffer that only records, and checks the recorded
 * sequence. That sequence holds the temporary render targets, a color (Dxt1), alpha (BC4) and
 * stitch dispatch for each mip, the block-count data, the copies into the destination and the
 * releases. Further cases check the endpoint match tables, kernel choice by block count and sRGB,
 * rounding of partial blocks, and QualitySettings.masterTextureLimit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class Dxt5CompressionTests
{
    /// <summary>
    /// Builds the match tables, three named compute shaders and a source texture the size of the
    /// destination. It records one Compress, plus Dispose when asked, into a fresh buffer and
    /// returns the commands.
    /// </summary>
    static List<RecordedCommand> Compress(Texture2D destination, int srgb, bool useMips, bool dispose = false)
    {
        var (match5, match6) = Dxt5CompressionHelper.BuildDxtTables();
        var resources = new Dxt5Resources
        {
            Dxt1Compression = new ComputeShader { name = "Dxt1" },
            BC4Compression = new ComputeShader { name = "BC4" },
            Stitch = new ComputeShader { name = "Stitch" },
        };
        var source = new Texture2D(destination.width, destination.height);
        var compressor = new Dxt5Compressor(new RenderTargetIdentifier(source), destination, match5, match6, Dxt5CompressionHelper.AllocateCBuffer(), 1, srgb, useMips);
        var cmd = new CommandBuffer();
        compressor.Compress(cmd, ref resources);
        if (dispose) compressor.Dispose(cmd);
        return cmd.commands;
    }

    static IEnumerable<object[]> Named(List<RecordedCommand> commands, string name) => commands.Where(c => c.name == name).Select(c => c.args);

    static (string shader, object kernel, object x, object y, object z)[] Dispatches(List<RecordedCommand> commands) =>
        Named(commands, "DispatchCompute").Select(a => (a[0].ToString(), a[1], a[2], a[3], a[4])).ToArray();

    [Fact]
    public void CompressRecordsEachMipsPassesCopiesAndReleases()
    {
        var (match5, match6) = Dxt5CompressionHelper.BuildDxtTables();
        // 256 entries, one per 8-bit value, each 8 bytes wide, matching the float2 array the table
        // uploads.
        Assert.Equal((256, 8), (match5.count, match5.stride));
        Assert.Equal(new float2(Dxt1Tables.Match6Table[200].X, Dxt1Tables.Match6Table[200].Y), ((float2[])match6.data)[200]);

        var commands = Compress(new Texture2D(64, 64), 0, true, dispose: true);

        Assert.Equal(3, Named(commands, "GetTemporaryRT").Count());
        // 16x16 blocks: 5 mips down to 1x1 blocks, each with a color, an alpha and a stitch pass.
        var dispatches = Dispatches(commands);
        Assert.Equal(15, dispatches.Length);
        Assert.Equal(("Dxt1", 0, 2, 2, 1), dispatches[0]);
        Assert.Equal(("BC4", 0, 1, 16, 16), dispatches[1]);
        Assert.Equal(("Stitch", 0, 2, 2, 1), dispatches[2]);
        Assert.Equal(new uint[] { 1, 0, 16, 16 }, Named(commands, "SetComputeBufferData").First()[1]);
        var copies = Named(commands, "CopyTexture").ToArray();
        Assert.Equal(5, copies.Length);
        // The first copy reads mip 0 of a block-sized target, 16x16 texels for 64x64 pixels, into
        // mip 0 of the destination.
        Assert.Equal(new object[] { 0, 16, 16, 0 }, new[] { copies[0][2], copies[0][5], copies[0][6], copies[0][9] });
        Assert.Equal(3, Named(commands, "ReleaseTemporaryRT").Count());
        Assert.Equal(5, Dxt5CompressionHelper.CalculateLowesPossibleGPUMip(new int2(64, 64)));
    }

    [Fact]
    public void MatchTableEntriesReproduceTheirValueWithTheClosestEndpoints()
    {
        // Widens a 5- or 6-bit endpoint to 8 bits by repeating its top bits below it. For 5 bits
        // this is v << 3 | v >> 2, so 31 becomes 248 | 7 = 255.
        static int Expand(int value, int bits) => (value << (8 - bits)) | (value >> (2 * bits - 8));
        foreach (var (table, bits, error) in new[] { (Dxt1Tables.Match5Table, 5, 1.34f), (Dxt1Tables.Match6Table, 6, 0.67f) })
        {
            Assert.Equal(256, table.Length);
            for (var v = 0; v < 256; v++)
                Assert.InRange((2 * Expand(table[v].X, bits) + Expand(table[v].Y, bits)) / 3f - v, -error, error);
        }
        // 8 is met exactly by 1/1 and by 0/3; the endpoints closer together win.
        Assert.Equal((1, 1), (Dxt1Tables.Match5Table[8].X, Dxt1Tables.Match5Table[8].Y));
    }

    [Fact]
    public void SmallBlockCountsAndSrgbChooseTheKernels()
    {
        // 16x16 pixels are 4x4 blocks and 64x64 pixels are 16x16 blocks. With srgb set, the
        // smaller texture picks color kernel 3 and stitch kernel 1, the larger one kernels 2 and
        // 0.
        var small = Dispatches(Compress(new Texture2D(16, 16), 1, false));
        Assert.Equal(("Dxt1", 3), (small[0].shader, small[0].kernel));
        Assert.Equal(("Stitch", 1), (small[2].shader, small[2].kernel));
        var large = Dispatches(Compress(new Texture2D(64, 64), 1, false));
        Assert.Equal(("Dxt1", 2), (large[0].shader, large[0].kernel));
        Assert.Equal(("Stitch", 0), (large[2].shader, large[2].kernel));
    }

    [Fact]
    public void PartialBlocksRoundUpAndTinyTexturesKeepOneMip()
    {
        var commands = Compress(new Texture2D(10, 6), 0, true);
        var descriptor = (RenderTextureDescriptor)Named(commands, "GetTemporaryRT").First()[1];
        // 10x6 pixels round up to 3x2 blocks of 4x4 (2.5 and 1.5 rounded up), with room for two
        // mips.
        Assert.Equal((3, 2, 2), (descriptor.width, descriptor.height, descriptor.mipCount));
        var copies = Named(commands, "CopyTexture").Select(c => (c[5], c[6])).ToArray();
        Assert.Equal(new[] { ((object)3, (object)2), (1, 1) }, copies);
        // The alpha pass covers partial blocks too: 10x6 and then 5x3 pixels.
        var alpha = Dispatches(commands).Where(d => d.shader == "BC4").Select(d => (d.y, d.z)).ToArray();
        Assert.Equal(new[] { ((object)3, (object)2), (2, 1) }, alpha);

        // A 10x4 texture gets 0 here and only one copy.
        Assert.Equal(0, Dxt5CompressionHelper.CalculateLowesPossibleGPUMip(new int2(10, 4)));
        Assert.Single(Named(Compress(new Texture2D(10, 4), 0, true), "CopyTexture"));
    }

    [Fact]
    public void MasterTextureLimitSkipsTheDroppedMipsWhenCopying()
    {
        // Dropping one mip level makes the first copy read source mip 1, 8x8 blocks, into
        // destination mip 0, and leaves four copies. The global setting is put back in finally for
        // later cases.
        QualitySettings.masterTextureLimit = 1;
        try
        {
            var copies = Named(Compress(new Texture2D(64, 64), 0, true), "CopyTexture").ToArray();
            Assert.Equal(4, copies.Length);
            Assert.Equal(new object[] { 1, 8, 8, 0 }, new[] { copies[0][2], copies[0][5], copies[0][6], copies[0][9] });
        }
        finally
        {
            QualitySettings.masterTextureLimit = 0;
        }
    }
}
