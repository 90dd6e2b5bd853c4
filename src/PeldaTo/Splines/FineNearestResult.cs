/*
 * Nearest-point result giving the segment index, the time within that segment, the distance and
 * the position.
 */
using Unity.Mathematics;

namespace PeldaTo.Splines
{
    public struct FineNearestResult
    {
        public int segmentIndex;
        public float segmentTime;
        public float distance;
        public float3 position;
    }
}
