/*
 * Exposes the wheel's radius and offset, which DriverAnimController uses to scale its reference
 * wheel and shift it along the wheel's up axis.
 */
using UnityEngine;

namespace Driver
{
    public class DriverSteeringWheel : MonoBehaviour
    {
        [SerializeField]
        private float m_radius;
        [SerializeField]
        private float m_offset;

        public float radius
        {
            get
            {
                return m_radius;
            }
        }

        public float offset 
        { 
            get
            {
                return m_offset;
            }
        }
    }
}
