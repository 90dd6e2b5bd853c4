// Stands in for the engine: rendering is recorded, not drawn. Command buffers keep each command
// with its arguments, buffers keep their data and textures their sizes, and materials, renderers
// and property blocks keep their values.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace UnityEngine
{
    public static class Shader
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        /// <summary>One stable id per name, shared with Animator.StringToHash.</summary>
        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();

        public Material() { }

        /// <summary>
        /// Copies only the name and the colors set through SetColor, whereas Unity's copy
        /// constructor takes the source's shader and all of its properties.
        /// </summary>
        public Material(Material source)
        {
            name = source.name;
            m_Colors = new Dictionary<int, Color>(source.m_Colors);
        }

        public void SetColor(string name, Color value) => m_Colors[Shader.PropertyToID(name)] = value;
        public Color GetColor(string name) => m_Colors.TryGetValue(Shader.PropertyToID(name), out var value) ? value : default;
        internal override Object CloneObject() => new Material(this);
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, Vector4> m_Vectors = new Dictionary<int, Vector4>();
        public void SetVector(string name, Vector4 value) => m_Vectors[Shader.PropertyToID(name)] = value;
        public Vector4 GetVector(string name) => m_Vectors.TryGetValue(Shader.PropertyToID(name), out var value) ? value : default;
    }

    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock m_PropertyBlock = new MaterialPropertyBlock();
        public Material sharedMaterial { get; set; }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_PropertyBlock.m_Vectors.Clear();
            foreach (var pair in properties.m_Vectors) m_PropertyBlock.m_Vectors[pair.Key] = pair.Value;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.m_Vectors.Clear();
            foreach (var pair in m_PropertyBlock.m_Vectors) properties.m_Vectors[pair.Key] = pair.Value;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public int vertexCount => vertices.Length;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public int mipmapCount { get; protected set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>A texture with its full mip chain, down to 1x1.</summary>
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            mipmapCount = (int)Math.Floor(Math.Log2(Math.Max(width, height))) + 1;
        }
    }

    public class ComputeShader : Object { }

    public enum ComputeBufferType { Default = 0, Constant = 64 }
    public enum ComputeBufferMode { Immutable, Dynamic }

    public class ComputeBuffer
    {
        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default, ComputeBufferMode.Immutable) { }

        /// <summary>
        /// Type and usage are ignored here, whereas Unity creates the buffer with that type and
        /// usage mode.
        /// </summary>
        public ComputeBuffer(int count, int stride, ComputeBufferType type, ComputeBufferMode usage)
        {
            this.count = count;
            this.stride = stride;
        }

        public int count { get; }
        public int stride { get; }
        /// <summary>A copy of what SetData last set.</summary>
        public Array data { get; private set; }

        public void SetData<T>(NativeArray<T> data) where T : struct => this.data = data.ToArray();
        public override string ToString() => $"ComputeBuffer({count}x{stride})";
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R32G32_UInt = 58, R32G32B32A32_UInt = 106 }
}

namespace UnityEngine.Rendering
{
    using UnityEngine.Experimental.Rendering;

    public struct RenderTargetIdentifier
    {
        public RenderTargetIdentifier(int nameID) { this.nameID = nameID; texture = null; mipLevel = 0; }
        public RenderTargetIdentifier(Texture texture) { nameID = 0; this.texture = texture; mipLevel = 0; }
        public RenderTargetIdentifier(RenderTargetIdentifier target, int mipLevel) { this = target; this.mipLevel = mipLevel; }
        public int nameID { get; }
        public Texture texture { get; }
        public int mipLevel { get; }
        public override string ToString() => (texture != null ? texture.name : "#" + nameID) + (mipLevel != 0 ? "@mip" + mipLevel : "");
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, GraphicsFormat colorFormat, int depthBufferBits, int mipCount)
        {
            this.width = width;
            this.height = height;
            graphicsFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            this.mipCount = mipCount;
            enableRandomWrite = useMipMap = autoGenerateMips = false;
        }

        public int width, height, depthBufferBits, mipCount;
        public GraphicsFormat graphicsFormat;
        public bool enableRandomWrite, useMipMap, autoGenerateMips;
        public override string ToString() => $"{width}x{height} {graphicsFormat} mips {mipCount}";
    }

    /// <summary>One recorded command: its name and its arguments in call order.</summary>
    public sealed class RecordedCommand
    {
        public RecordedCommand(string name, object[] args) { this.name = name; this.args = args; }
        public string name { get; }
        public object[] args { get; }
        public override string ToString() => name + "(" + string.Join(", ", args.Select(a => a is Array array ? "[" + array.Length + " items]" : a?.ToString() ?? "null")) + ")";
    }

    public class CommandBuffer
    {
        public List<RecordedCommand> commands { get; } = new List<RecordedCommand>();
        private void Record(string name, params object[] args) => commands.Add(new RecordedCommand(name, args));

        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1) =>
            Record(nameof(DrawRenderer), renderer, material, submeshIndex, shaderPass);

        public void SetComputeBufferData<T>(ComputeBuffer buffer, NativeArray<T> data, int nativeBufferStartIndex, int graphicsBufferStartIndex, int count) where T : struct =>
            Record(nameof(SetComputeBufferData), buffer, data.ToArray(), nativeBufferStartIndex, graphicsBufferStartIndex, count);

        public void GetTemporaryRT(int nameID, RenderTextureDescriptor desc) => Record(nameof(GetTemporaryRT), nameID, desc);
        public void ReleaseTemporaryRT(int nameID) => Record(nameof(ReleaseTemporaryRT), nameID);

        public void CopyTexture(RenderTargetIdentifier src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            RenderTargetIdentifier dst, int dstElement, int dstMip, int dstX, int dstY) =>
            Record(nameof(CopyTexture), src, srcElement, srcMip, srcX, srcY, srcWidth, srcHeight, dst, dstElement, dstMip, dstX, dstY);

        public void SetComputeTextureParam(ComputeShader computeShader, int kernelIndex, int nameID, RenderTargetIdentifier rt, int mipLevel) =>
            Record(nameof(SetComputeTextureParam), computeShader, kernelIndex, nameID, rt, mipLevel);

        public void SetComputeBufferParam(ComputeShader computeShader, int kernelIndex, int nameID, ComputeBuffer buffer) =>
            Record(nameof(SetComputeBufferParam), computeShader, kernelIndex, nameID, buffer);

        public void SetComputeConstantBufferParam(ComputeShader computeShader, int nameID, ComputeBuffer buffer, int offset, int size) =>
            Record(nameof(SetComputeConstantBufferParam), computeShader, nameID, buffer, offset, size);

        public void SetComputeIntParam(ComputeShader computeShader, int nameID, int val) =>
            Record(nameof(SetComputeIntParam), computeShader, nameID, val);

        public void DispatchCompute(ComputeShader computeShader, int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) =>
            Record(nameof(DispatchCompute), computeShader, kernelIndex, threadGroupsX, threadGroupsY, threadGroupsZ);
    }
}
