// Stands in for the engine: native containers over real unmanaged memory, shared by every copy of
// the struct and freed by Dispose, and jobs that run Execute at once when scheduled.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections.LowLevel.Unsafe;
using Unsafe = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    [AttributeUsage(AttributeTargets.Field)] public sealed class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class WriteOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class DeallocateOnJobCompletionAttribute : Attribute { }

    public unsafe struct NativeArray<T> : IDisposable where T : struct
    {
        internal void* m_Buffer;
        internal int m_Length;
        // None marks a view into memory that another container owns.
        internal Allocator m_Allocator;

        public NativeArray(int length, Allocator allocator)
        {
            m_Buffer = NativeMemory.AllocZeroed((nuint)Math.Max(1, length * Unsafe.SizeOf<T>()));
            m_Length = length;
            m_Allocator = allocator;
        }

        internal NativeArray(void* buffer, int length)
        {
            m_Buffer = buffer;
            m_Length = length;
            m_Allocator = Allocator.None;
        }

        public int Length => m_Length;
        public bool IsCreated => m_Buffer != null;

        public T this[int index]
        {
            get => Unsafe.Read<T>((byte*)m_Buffer + (long)CheckIndex(index) * Unsafe.SizeOf<T>());
            set => Unsafe.Write((byte*)m_Buffer + (long)CheckIndex(index) * Unsafe.SizeOf<T>(), value);
        }

        private int CheckIndex(int index)
        {
            if ((uint)index >= (uint)m_Length)
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
            return index;
        }

        public T[] ToArray()
        {
            var result = new T[m_Length];
            for (var i = 0; i < m_Length; i++) result[i] = this[i];
            return result;
        }

        public void Dispose()
        {
            // Disposing a view or an already freed array does nothing here, where Unity throws.
            // Only this copy is cleared, so other copies keep the freed pointer.
            if (m_Allocator != Allocator.None && m_Buffer != null) NativeMemory.Free(m_Buffer);
            m_Buffer = null;
            m_Length = 0;
        }
    }

    public unsafe struct NativeList<T> : IDisposable where T : struct
    {
        private struct ListData
        {
            public void* Ptr;
            public int Length;
            public int Capacity;
        }

        private ListData* m_ListData;

        public NativeList(Allocator allocator) : this(1, allocator) { }

        public NativeList(int initialCapacity, Allocator allocator)
        {
            m_ListData = (ListData*)NativeMemory.AllocZeroed((nuint)sizeof(ListData));
            m_ListData->Capacity = Math.Max(1, initialCapacity);
            m_ListData->Ptr = NativeMemory.AllocZeroed((nuint)(m_ListData->Capacity * Unsafe.SizeOf<T>()));
        }

        public int Length => m_ListData->Length;
        public bool IsCreated => m_ListData != null;

        public T this[int index]
        {
            get => AsArray()[index];
            set { var array = AsArray(); array[index] = value; }
        }

        public void Add(T value)
        {
            ResizeUninitialized(m_ListData->Length + 1);
            this[m_ListData->Length - 1] = value;
        }

        public void Clear() => m_ListData->Length = 0;

        public void ResizeUninitialized(int length)
        {
            if (length > m_ListData->Capacity)
            {
                var capacity = Math.Max(length, m_ListData->Capacity * 2);
                m_ListData->Ptr = NativeMemory.Realloc(m_ListData->Ptr, (nuint)(capacity * Unsafe.SizeOf<T>()));
                m_ListData->Capacity = capacity;
            }
            m_ListData->Length = length;
        }

        /// <summary>A view of the current items; it stays valid until the list grows or is disposed.</summary>
        public NativeArray<T> AsArray() => new NativeArray<T>(m_ListData->Ptr, m_ListData->Length);

        /// <summary>Jobs run when they are scheduled, so the length that a deferred job sees is the current one.</summary>
        public NativeArray<T> AsDeferredJobArray() => AsArray();

        public static implicit operator NativeArray<T>(NativeList<T> list) => list.AsArray();

        public void Dispose()
        {
            if (m_ListData == null) return;
            NativeMemory.Free(m_ListData->Ptr);
            NativeMemory.Free(m_ListData);
            m_ListData = null;
        }
    }

    public static class NativeSortExtension
    {
        public static void Sort<T, U>(this NativeArray<T> array, U comparer) where T : struct where U : IComparer<T>
        {
            var items = array.ToArray();
            // A stable insertion order keeps items that compare equal where they were.
            var sorted = new List<T>(items.Length);
            foreach (var item in items)
            {
                var at = sorted.Count;
                while (at > 0 && comparer.Compare(sorted[at - 1], item) > 0) at--;
                sorted.Insert(at, item);
            }
            for (var i = 0; i < sorted.Count; i++) array[i] = sorted[i];
        }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class NativeDisableUnsafePtrRestrictionAttribute : Attribute { }

    public static unsafe class UnsafeUtility
    {
        public static void* AddressOf<T>(ref T output) where T : struct => System.Runtime.CompilerServices.Unsafe.AsPointer(ref output);
        public static T ReadArrayElement<T>(void* source, int index) => System.Runtime.CompilerServices.Unsafe.Read<T>((byte*)source + (long)index * System.Runtime.CompilerServices.Unsafe.SizeOf<T>());
        public static int SizeOf<T>() where T : struct => System.Runtime.CompilerServices.Unsafe.SizeOf<T>();
    }

    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(NativeArray<T> nativeArray) where T : struct => nativeArray.m_Buffer;
    }
}

namespace Unity.Jobs
{
    public interface IJob { void Execute(); }
    public interface IJobParallelFor { void Execute(int index); }
    public interface IJobParallelForDefer { void Execute(int index); }

    /// <summary>Scheduled jobs have already run, so completing a handle has nothing left to wait for.</summary>
    public struct JobHandle
    {
        public void Complete() { }
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            jobData.Execute();
            return default;
        }
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            // innerloopBatchCount is ignored and indices run in order on the calling thread. Unity
            // uses it to split the indices into batches across worker threads.
            for (var i = 0; i < arrayLength; i++) jobData.Execute(i);
            return default;
        }
    }

    public static class IJobParallelForDeferExtensions
    {
        public static JobHandle Schedule<T, U>(this T jobData, Unity.Collections.NativeList<U> list, int innerloopBatchCount, JobHandle dependsOn = default)
            where T : struct, IJobParallelForDefer where U : struct
        {
            for (var i = 0; i < list.Length; i++) jobData.Execute(i);
            return default;
        }
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class BurstCompileAttribute : Attribute { }
}
