using UnityEngine;

namespace Driver
{
    public class DriverIKTarget : MonoBehaviour
    {
        public DriverTargetType type;
        public DriverLimbType hand;

#if UNITY_EDITOR
        void OnDrawGizmosSelected()
        {
            var pos = transform.position;
            float radius = 0.075f;
            Gizmos.color = Color.green;
            Gizmos.DrawRay(pos, transform.up * radius);
            Gizmos.DrawRay(pos, -transform.up * radius);
            Gizmos.color = Color.blue;
            Gizmos.DrawRay(pos, -transform.forward * radius);
            Gizmos.DrawRay(pos, transform.forward * radius);
            Gizmos.DrawRay(pos, (transform.forward + transform.right * 0.5f) * radius);
            Gizmos.DrawRay(pos, (transform.forward - transform.right * 0.5f) * radius);
        }
#endif
    }
}
