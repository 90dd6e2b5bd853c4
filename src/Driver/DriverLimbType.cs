/*
 * Which hand grips a target; Auto picks by the target's side of the driver.
 */
namespace Driver
{
    public enum DriverLimbType
    {
        Auto,
        LeftHand,
        RightHand
    }
}
