/*
 * Tags a lever object so Setup can find its DriverLeverAnimator by type.
 */
using UnityEngine;

namespace Driver
{
    public class DriverTargetAnimator : MonoBehaviour
    {
        public DriverTargetType target;
    }
}
