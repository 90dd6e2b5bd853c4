/*
 * Declares the P/Invoke entry points of the native library named by pluginName, which the runtime
 * loads on the first call. Every RaceXDS_ function takes the engine handle as its first argument.
 * The ref Vector3 and out struct parameters pass pointers, so the native side must use the same
 * field layouts.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace PelvaLix.Points
{
    public class NativeAPI
    {
        /// <summary>
        /// Library name without platform prefix or file extension; each DllImport below resolves
        /// against it.
        /// </summary>
        public const string pluginName = "RaceXDS";

        [DllImport(pluginName)]
        public static extern nint GetXDSVersion();

        [DllImport(pluginName)]
        public static extern nint GetRaceXDS();

        /// <summary>
        /// Signature that native code calls back through; each message's native text is marshaled
        /// into a managed string.
        /// </summary>
        public delegate void RaceXDS_LogCallback(string text);
        [DllImport(pluginName)]
        public static extern void RaceXDS_SetLogCallback(nint p, RaceXDS_LogCallback callback);

        [DllImport(pluginName)]
        public static extern void RaceXDS_Reset(nint p);

        [DllImport(pluginName)]
        public static extern void RaceXDS_WriteDriftSector(nint p, int nsec, ref Vector3 p1, ref Vector3 p2, bool isblank, float sideChangeFactor, float max_scores);

        [DllImport(pluginName)]
        public static extern void RaceXDS_SetCarParams(nint p, float driftvel, float driftang, float externalPointsFactor, ref Vector3 vcarFrontPoint);

        [DllImport(pluginName)]
        public static extern void RaceXDS_SetLeaderParams(nint p, float driftang, ref Vector3 vcarFrontPoint);

        [DllImport(pluginName)]
        public static extern void RaceXDS_Update(nint p, float dt);

        [DllImport(pluginName)]
        public static extern int RaceXDS_GetCurSector(nint p);

        [DllImport(pluginName)]
        public static extern void RaceXDS_SetCoordSys(nint p, ref Vector3 right, ref Vector3 front, ref Vector3 top);

        [DllImport(pluginName)]
        public static extern void RaceXDS_SetSpawnPoint(nint p, ref Vector3 position, ref Vector3 front);

        [DllImport(pluginName)]
        public static extern void RaceXDS_GetOutput(nint p, out sRaceXDS_Output sOut);

        /// <summary>
        /// ns picks the sector whose result the engine copies into sOut.
        /// </summary>
        [DllImport(pluginName)]
        public static extern void RaceXDS_GetOutputDriftSector(nint p, int ns, out sRaceXDS_DriftSector sOut);

    }
}
