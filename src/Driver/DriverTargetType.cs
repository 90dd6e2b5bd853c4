/*
 * Kinds of grip target; ShifterTopGrip leaves Auto right-hand targets unflipped.
 */
namespace Driver
{
    public enum DriverTargetType
    {
        Shifter,
        Handbrake,
        SteeringWheel,
        ShifterTopGrip
    }
}
