/*
 * Records onto a CommandBuffer the compute work that turns a source texture into DXT5 blocks and
 * copies them into a destination texture. Compress allocates three temporary targets sized in 4x4
 * blocks. For each mip level it refills one shared constant buffer with quality, mip and block
 * counts. It then dispatches a color pass and an alpha pass into separate targets, and a stitch
 * pass that merges them into the result target. BuildDxtTables and AllocateCBuffer create the
 * buffers the Dxt5Compressor struct carries, and Dispose releases the temporaries by the same
 * property IDs.
 */
using System;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using Rendering = UnityEngine.Experimental.Rendering;

public static class Dxt5CompressionHelper
{
    /// <summary>
    /// Entry count of each lookup buffer built by BuildDxtTables; ConvertTable copies at most this
    /// many points.
    /// </summary>
    private const int DxtTableCount = 256;
    private const int GroupSize = 8;
    /// <summary>
    /// The constant buffer holds four uints (quality, mip, blocks.x, blocks.y), which gives a
    /// 16-byte stride.
    /// </summary>
    private const int CBufferUintSize = 4;
    private const int CBufferByteStride = CBufferUintSize * sizeof(uint);
    /// <summary>
    /// The sRGB flag is multiplied by this, so kernels 0 and 1 are linear and kernels 2 and 3 are
    /// their sRGB counterparts.
    /// </summary>
    private const int SrgbKernelsOffset = 2;

    private static class ShaderProperties
    {
        /// <summary>
        /// IDs are hashed once when the class is first used; each name must match the property name
        /// declared in the compute shaders.
        /// </summary>
        public static readonly int Source = Shader.PropertyToID(nameof(Source));
        public static readonly int Output = Shader.PropertyToID(nameof(Output));
        public static readonly int Colors = Shader.PropertyToID(nameof(Colors));
        public static readonly int Alpha = Shader.PropertyToID(nameof(Alpha));
        public static readonly int Result = Shader.PropertyToID(nameof(Result));
        public static readonly int UseSNorm = Shader.PropertyToID(nameof(UseSNorm));
        public static readonly int Mip = Shader.PropertyToID(nameof(Mip));
        /// <summary>
        /// The field names end in Id, so nameof would not give the shader name; these two use
        /// literals instead.
        /// </summary>
        public static readonly int Match5TableId = Shader.PropertyToID("Match5Table");
        public static readonly int Match6TableId = Shader.PropertyToID("Match6Table");
        public static readonly int InternalCompressedDxt1Target = Shader.PropertyToID(nameof(InternalCompressedDxt1Target));
        public static readonly int InternalCompressedBc4Target = Shader.PropertyToID(nameof(InternalCompressedBc4Target));
        public static readonly int InternalDxt5ResultTarget = Shader.PropertyToID(nameof(InternalDxt5ResultTarget));
        public static readonly int CompressionData = Shader.PropertyToID(nameof(CompressionData));
    }

    /// <summary>
    /// Rounds up to whole 4x4 blocks: a width of 10 gives (10 + 3) &gt;&gt; 2 = 3.
    /// </summary>
    private static int BlockSize(int size) => (size + 3) >> 2;

    // ------------------------------------------------- //
    // ------- Compression Table Conversion ------- //
    // ------------------------------------------------- //

    private static void ConvertTable(Dxt1Tables.Byte2[] table, NativeArray<float2> output)
    {
        // Leaves output untouched when there is nothing to copy, so those entries keep whatever
        // they held before.
        if (table == null || table.Length == 0 || !output.IsCreated)
        {
            return;
        }

        // Copies only the overlap of the two lengths, so neither array is indexed past its end.
        for (var i = 0; i < output.Length && i < table.Length; i++)
        {
            var point = table[i];
            output[i] = new float2(point.X, point.Y);
        }
    }

    /// <summary>
    /// Returns two new buffers of 256 float2 entries, 8 bytes each; the caller owns them and
    /// nothing here releases them.
    /// </summary>
    public static (ComputeBuffer match5table, ComputeBuffer match6table) BuildDxtTables()
    {
        var conversion = new NativeArray<float2>(DxtTableCount, Allocator.Temp);
        ConvertTable(Dxt1Tables.Match5Table, conversion);
        var match5Buffer = new ComputeBuffer(DxtTableCount, UnsafeUtility.SizeOf<float2>());
        match5Buffer.SetData(conversion);

        // The same NativeArray is reused for the second table, so its contents are overwritten up
        // to the second table's length.
        ConvertTable(Dxt1Tables.Match6Table, conversion);
        var match6Buffer = new ComputeBuffer(DxtTableCount, UnsafeUtility.SizeOf<float2>());
        match6Buffer.SetData(conversion);
        return (match5Buffer, match6Buffer);
    }

    // ------------------------------------------------- //
    // ------- Compression Table Conversion End ------- //
    // ------------------------------------------------- //

    public static ComputeBuffer AllocateCBuffer()
    {
        // A single-element constant buffer; its contents are set only through the command buffer
        // in FillCbuffer, once for every mip, so it is dynamic.
        return new ComputeBuffer(1, CBufferByteStride, ComputeBufferType.Constant, ComputeBufferMode.Dynamic);
    }

    private static unsafe void FillCbuffer(
        CommandBuffer buffer,
        ComputeBuffer cbuffer,
        int quality,
        int mip,
        int2 blocks)
    {
        var data = new NativeArray<uint>(CBufferUintSize, Allocator.Temp);
        var unsafePointer = NativeArrayUnsafeUtility.GetUnsafePtr(data);
        // Packs the four values in the order the shader's CompressionData reads them. The blocks
        // are cast to uint, so counts must not be negative.
        *(uint4*)unsafePointer = new uint4((uint)quality, (uint)mip, (uint2)blocks);

        // Records the upload into the command buffer rather than writing the buffer immediately.
        buffer.SetComputeBufferData(cbuffer, data, 0, 0, data.Length);
        data.Dispose();
    }

    // ------------------------------------------------- //
    // -------- Compression Resource Allocation -------- //
    // ------------------------------------------------- //

    private static void AllocateCompressionResources(CommandBuffer buffer, int2 size, int mips = 0)
    {
        // Size is in blocks, not pixels. Each texel holds one 64-bit DXT1 or BC4 block, which is
        // why the format is two 32-bit uints.
        var descriptor = new RenderTextureDescriptor(size.x, size.y, Rendering.GraphicsFormat.R32G32_UInt, 0, mips)
        {
            enableRandomWrite = true,
            useMipMap = true,
            autoGenerateMips = false,
        };

        buffer.GetTemporaryRT(ShaderProperties.InternalCompressedDxt1Target, descriptor);
        buffer.GetTemporaryRT(ShaderProperties.InternalCompressedBc4Target, descriptor);

        // A DXT5 block is 128 bits (the alpha half plus the color half), so the result target uses
        // four 32-bit uints per texel.
        var resultDescriptor = new RenderTextureDescriptor(size.x, size.y, Rendering.GraphicsFormat.R32G32B32A32_UInt, 0, mips)
        {
            enableRandomWrite = true,
            useMipMap = true,
            autoGenerateMips = false,
        };

        buffer.GetTemporaryRT(ShaderProperties.InternalDxt5ResultTarget, resultDescriptor);
    }

    // ------------------------------------------------ //
    // -------- Compression Resource Allocation Info -------- //
    // ------------------------------------------------ //

    public static int CalculateLowesPossibleGPUMip(int2 resolution)
    {
        // There is no point in doing this for smaller textures
        if (resolution.x <= 4 || resolution.y <= 4)
        {
            return 0;
        }

        // Number of halvings until a side reaches 4 pixels, plus one. For 1024x512: log2 gives
        // (10, 9), minus 2 gives (8, 7), and the max plus 1 is 9 levels.
        var log = (int2)math.round(math.log2(resolution));
        log = math.abs(log - 2);
        return math.max(log.x, log.y) + 1;
    }

    public static void Compress(this ref Dxt5Compressor compressor, CommandBuffer buffer, ref Dxt5Resources resources)
    {
        var size = new int2(compressor.Destination.width, compressor.Destination.height);
        var blockSize = new int2(BlockSize(size.x), BlockSize(size.y));
        // Mip count is capped by the destination's own mip count and forced to at least 1, so mip
        // 0 is always compressed.
        var calculateMips = compressor.UseMips ? CalculateLowesPossibleGPUMip(size) : 0;
        calculateMips = math.min(calculateMips, compressor.Destination.mipmapCount);
        calculateMips = math.max(calculateMips, 1);

        // Allocate any resources required for compression
        AllocateCompressionResources(buffer, blockSize, calculateMips);

        var destinationCompressedDxt1Target = new RenderTargetIdentifier(ShaderProperties.InternalCompressedDxt1Target);
        var destinationCompressedBc4Target = new RenderTargetIdentifier(ShaderProperties.InternalCompressedBc4Target);
        var destinationDxt5ResultTarget = new RenderTargetIdentifier(ShaderProperties.InternalDxt5ResultTarget);

        for (int i = 0; i < calculateMips; i++)
        {
            var source = new RenderTargetIdentifier(compressor.Source, i);
            // Per-mip sizes never drop below 1: 256 >> 9 is 0, which becomes 1.
            int2 pixels = math.max(new int2(1, 1), size >> i);
            int2 blocks = math.max(new int2(1, 1), blockSize >> i);


            // The same constant buffer is refilled before every mip. Each set of dispatches reads
            // the mip and block counts recorded just before it.
            FillCbuffer(buffer, compressor.CBuffer, compressor.Quality, i, blocks);
            // Run the Compression passes

            RunDxt1(
                buffer,
                resources.Dxt1Compression,
                compressor.CBuffer,
                source,
                destinationCompressedDxt1Target,
                compressor.Match5Table,
                compressor.Match6Table,
                blocks,
                i,
                compressor.Srgb);
            // Alpha is encoded from the same source mip but dispatched in pixels, while the color
            // and stitch passes are dispatched in blocks.
            RunBc4(buffer, resources.BC4Compression, source, destinationCompressedBc4Target, pixels, i);

            // Stitch together the DXT5
            RunStitch(
                buffer,
                resources.Stitch,
                compressor.CBuffer,
                destinationCompressedDxt1Target,
                destinationCompressedBc4Target,
                destinationDxt5ResultTarget,
                blocks,
                i);
        }

        // Skips the mips that the global texture limit drops. With a limit of 1, result mip 1
        // lands in destination mip 0. If startMip reaches calculateMips, nothing is copied.
        var startMip = math.min(compressor.Destination.mipmapCount - 1, QualitySettings.masterTextureLimit);
        var textureSourceRt = new RenderTargetIdentifier(ShaderProperties.InternalDxt5ResultTarget);
        var textureDestinationTarget = new RenderTargetIdentifier(compressor.Destination);
        for (int mip = startMip; mip < calculateMips; mip++)
        {
            // The result texture holds one texel per block, so the copy region is in blocks: a
            // 256-pixel mip 0 copies 64x64 texels.
            int2 pixels = math.max(new int2(1, 1), blockSize >> mip);
            buffer.CopyTexture(textureSourceRt, 0, mip, 0, 0, pixels.x, pixels.y, textureDestinationTarget, 0, mip - startMip, 0, 0);
        }
    }

    /// <summary>
    /// Releases only the three temporary targets. The compressor's tables and constant buffer are
    /// left to whoever created them.
    /// </summary>
    public static void Dispose(this ref Dxt5Compressor compressor, CommandBuffer buffer)
    {
        buffer.ReleaseTemporaryRT(ShaderProperties.InternalCompressedDxt1Target);
        buffer.ReleaseTemporaryRT(ShaderProperties.InternalCompressedBc4Target);
        buffer.ReleaseTemporaryRT(ShaderProperties.InternalDxt5ResultTarget);
    }

    // -------------------------------------------------- //
    // -------- Compression Passes Support Methods -------- //
    // -------------------------------------------------- //

    private static void RunDxt1(
        CommandBuffer buffer,
        ComputeShader core,
        ComputeBuffer cbuffer,
        RenderTargetIdentifier source,
        RenderTargetIdentifier output,
        ComputeBuffer match5Table,
        ComputeBuffer match6Table,
        int2 blocks,
        int mip,
        int srgb)
    {
        // Any side under 8 blocks selects kernel 1, otherwise kernel 0. The sRGB offset is then
        // added, so blocks (4, 64) with srgb 1 use kernel 3.
        var kernel = math.any(blocks < GroupSize) ? 1 : 0;
        kernel += srgb * SrgbKernelsOffset;

        buffer.SetComputeTextureParam(core, kernel, ShaderProperties.Output, output, mip);
        buffer.SetComputeTextureParam(core, kernel, ShaderProperties.Source, source, mip);
        buffer.SetComputeBufferParam(core, kernel, ShaderProperties.Match5TableId, match5Table);
        buffer.SetComputeBufferParam(core, kernel, ShaderProperties.Match6TableId, match6Table);
        // Binds the whole 16-byte constant buffer written by FillCbuffer for this mip.
        buffer.SetComputeConstantBufferParam(core, ShaderProperties.CompressionData, cbuffer, 0, cbuffer.stride);

        // Rounds up to whole 8x8 thread groups: 100x50 blocks dispatch 13x7 groups.
        var groups = (int2)math.ceil((float2)blocks / GroupSize);
        buffer.DispatchCompute(core, kernel, groups.x, groups.y, 1);
    }

    private static void RunBc4(
        CommandBuffer buffer,
        ComputeShader core,
        RenderTargetIdentifier source,
        RenderTargetIdentifier output,
        int2 pixels,
        int mip,
        int snorm = 0)
    {
        buffer.SetComputeTextureParam(core, 0, ShaderProperties.Output, output, mip);
        buffer.SetComputeTextureParam(core, 0, ShaderProperties.Source, source, mip);
        buffer.SetComputeIntParam(core, ShaderProperties.UseSNorm, snorm);
        buffer.SetComputeIntParam(core, ShaderProperties.Mip, mip);
        // Groups are laid out as 1 in x and one per 4x4 block in y and z, partial blocks included.
        // A 64x32 mip dispatches 1x16x8 groups, and a 2-pixel side gives 1.
        buffer.DispatchCompute(core, 0, 1, BlockSize(pixels.x), BlockSize(pixels.y));
    }

    private static void RunStitch(
        CommandBuffer buffer,
        ComputeShader core,
        ComputeBuffer cbuffer,
        RenderTargetIdentifier colors,
        RenderTargetIdentifier alpha,
        RenderTargetIdentifier result,
        int2 blocks,
        int mip)
    {
        // Uses the same small-size kernel rule as the color pass, without the sRGB offset.
        var kernel = math.any(blocks < GroupSize) ? 1 : 0;
        buffer.SetComputeTextureParam(core, kernel, ShaderProperties.Colors, colors, mip);
        buffer.SetComputeTextureParam(core, kernel, ShaderProperties.Alpha, alpha, mip);
        buffer.SetComputeTextureParam(core, kernel, ShaderProperties.Result, result, mip);
        buffer.SetComputeConstantBufferParam(core, ShaderProperties.CompressionData, cbuffer, 0, cbuffer.stride);

        var groups = (int2)math.ceil((float2)blocks / GroupSize);
        buffer.DispatchCompute(core, kernel, groups.x, groups.y, 1);
    }
    // ----------------------------------------------------- //
    // -------- Compression Passes Support Methods End -------- //
    // ----------------------------------------------------- //
}

/// <summary>
/// Immutable bundle of inputs for one compression. Srgb is used as a multiplier, so 1 selects the
/// sRGB kernels and 0 the linear ones.
/// </summary>
public readonly struct Dxt5Compressor
{
    public readonly RenderTargetIdentifier Source;
    public readonly Texture Destination;
    public readonly ComputeBuffer Match5Table;
    public readonly ComputeBuffer Match6Table;
    public readonly ComputeBuffer CBuffer;
    public readonly int Quality;
    public readonly int Srgb;
    public readonly bool UseMips;


    public Dxt5Compressor(RenderTargetIdentifier source, Texture destination, ComputeBuffer match5Table, ComputeBuffer match6Table, ComputeBuffer cBuffer, int quality, int srgb, bool useMips)
    {
        this.Source = source;
        this.Destination = destination;
        this.Match5Table = match5Table;
        this.Match6Table = match6Table;
        this.CBuffer = cBuffer;
        this.Quality = quality;
        this.Srgb = srgb;
        this.UseMips = useMips;
    }
}

/// <summary>
/// Serializable lets Unity store and assign these three compute shaders as serialized fields.
/// </summary>
[Serializable]
public struct Dxt5Resources
{
    public ComputeShader Dxt1Compression;
    public ComputeShader BC4Compression;
    public ComputeShader Stitch;
}
