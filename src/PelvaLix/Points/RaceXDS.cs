/*
 * Maps each IRaceXDS call onto one native NativeAPI function, adding the engine handle stored at
 * construction as the first argument. Vectors arrive by value and are passed on by reference, so
 * the engine reads a pointer to the wrapper's own copy and cannot change the caller's vector.
 * Results come back in out structs that the engine fills.
 */
using System;
using AOT;
using UnityEngine;

namespace PelvaLix.Points
{
    public class RaceXDS : IRaceXDS
    {
        /// <summary>
        /// Handle returned by GetRaceXDS, passed unchanged to every native call; nothing here
        /// checks it for zero.
        /// </summary>
        nint m_ptr;
        // Kept alive here, as the engine keeps calling it after registration.
        static readonly NativeAPI.RaceXDS_LogCallback s_logCallback = LogCallback;
        public RaceXDS()
        {

            m_ptr = NativeAPI.GetRaceXDS();
            // Registered right after the handle is obtained, so messages the engine logs during
            // later calls reach LogCallback.
            NativeAPI.RaceXDS_SetLogCallback(m_ptr, s_logCallback);
        }

        public void Reset()
        {
            NativeAPI.RaceXDS_Reset(m_ptr);
        }
        public void SetCarParams(float driftvel, float driftang, float externalPointsFactor, Vector3 vcarFrontPoint)
        {
            NativeAPI.RaceXDS_SetCarParams(m_ptr, driftvel, driftang, externalPointsFactor, ref vcarFrontPoint);
        }
        public void SetLeaderParams(float driftang, Vector3 vcarFrontPoint)
        {
            NativeAPI.RaceXDS_SetLeaderParams(m_ptr, driftang, ref vcarFrontPoint);
        }
        public void Update(float dt)
        {
            NativeAPI.RaceXDS_Update(m_ptr, dt);
        }
        public void WriteDriftSector(int nsec, Vector3 p1, Vector3 p2, bool isBlank, float sideChangeFactor, float max_scores)
        {
            NativeAPI.RaceXDS_WriteDriftSector(m_ptr, nsec, ref p1, ref p2, isBlank, sideChangeFactor, max_scores);
        }
        public void SetCoordSys(Vector3 right, Vector3 front, Vector3 top)
        {
            NativeAPI.RaceXDS_SetCoordSys(m_ptr, ref right, ref front, ref top);
        }

        public void SetSpawnPoint(Vector3 position, Vector3 front)
        {
            NativeAPI.RaceXDS_SetSpawnPoint(m_ptr, ref position, ref front);
        }

        public int GetCurSector()
        {
            return NativeAPI.RaceXDS_GetCurSector(m_ptr);
        }

        public void GetOutput(out sRaceXDS_Output sOut)
        {
            NativeAPI.RaceXDS_GetOutput(m_ptr, out sOut);
        }
        public void GetOutputDriftSector(int ns, out sRaceXDS_DriftSector sOut)
        {
            NativeAPI.RaceXDS_GetOutputDriftSector(m_ptr, ns, out sOut);
        }
        /// <summary>
        /// Mono AOT needs this attribute so that native code can call this static method through
        /// the delegate registered above.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeAPI.RaceXDS_LogCallback))]
        public static void LogCallback(string text)
        {
            Debug.Log("XDS -> " + text);
        }
    }
}
