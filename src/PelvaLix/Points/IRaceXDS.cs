/*
 * Lists the engine operations, with no dependence on the native binding, so code can hold an
 * IRaceXDS rather than RaceXDS.
 */
using UnityEngine;

namespace PelvaLix.Points
{
    public interface IRaceXDS
    {
        void Reset();
        void SetCoordSys(Vector3 right, Vector3 front, Vector3 top);
        void SetSpawnPoint(Vector3 position, Vector3 front);
        /// <summary>
        /// p1 and p2 are the sector's end points, returned later as ln in sRaceXDS_DriftSector.
        /// </summary>
        void WriteDriftSector(int nsec, Vector3 p1, Vector3 p2, bool isBlank, float sideChangeFactor, float max_scores);
        void SetCarParams(float driftvel, float driftang, float externalPointsFactor, Vector3 vcarFrontPoint);
        void SetLeaderParams(float driftang, Vector3 vcarFrontPoint);
        void Update(float dt);
        int GetCurSector();
        void GetOutput(out sRaceXDS_Output sOut);
        void GetOutputDriftSector(int ns, out sRaceXDS_DriftSector sOut);
    }
}
