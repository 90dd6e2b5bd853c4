/*
 * Seats an animated driver in a car built from plain game objects. It checks steering and gear
 * animator states, hand IK targets and which hand's layer is active. It also checks how
 * DriverLeverAnimator clamps gears and eases its pivot toward the pattern's gate points. Lever
 * builds a shifter with a pivot and a grip IK target 0.15 up the pivot. SeatDriver adds a separate
 * steering-wheel reference with grips 0.18 either side, then calls DriverAnimController.Setup with
 * the car and seat.
 */
using System;
using Driver;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

public class DriverTests
{
    /// <summary>
    /// Two gate points on the pattern's second axis, which the side-point case shows maps to world
    /// z: one lies 0.1 behind the pivot and one 0.1 ahead.
    /// </summary>
    static readonly LeverPatternData UpDown = new LeverPatternData { points = new[] { new float2(0, -0.1f), new float2(0, 0.1f) } };

    static DriverLeverAnimator Lever(GameObject car, Vector3 position, LeverPatternData pattern)
    {
        var lever = Host.Child("Shifter", car, position);
        var pivot = Host.Child("Pivot", lever, Vector3.zero);
        EngineLoop.Load<DriverIKTarget>(Host.Child("Grip", pivot, new Vector3(0, 0.15f, 0)), ("type", DriverTargetType.Shifter));
        EngineLoop.Load<DriverTargetAnimator>(lever, ("target", DriverTargetType.Shifter));
        return EngineLoop.Load<DriverLeverAnimator>(lever, ("pattern", pattern), ("pivot", pivot.transform), ("angle", 20f));
    }

    // A car with a steering wheel (unless told otherwise) and a shifter at shifterX, and a driver seated in it.
    static (Animator driver, DriverAnimController controller, DriverLeverAnimator shifter) SeatDriver(float shifterX, bool wheel = true)
    {
        var car = new GameObject("Car");
        var seat = Host.Child("Seat", car, new Vector3(0, 0.5f, 0));
        if (wheel) EngineLoop.Load<DriverSteeringWheel>(Host.Child("Wheel", car, new Vector3(0, 1f, 0.5f)), ("m_radius", 0.18f), ("m_offset", 0f));
        var shifter = Lever(car, new Vector3(shifterX, 0.6f, 0.3f), UpDown);

        var reference = new GameObject("WheelReference");
        var bone = Host.Child("Bone", reference, Vector3.zero);
        foreach (var x in new[] { -0.18f, 0.18f })
            EngineLoop.Load<DriverIKTarget>(Host.Child("Grip", bone, new Vector3(x, 0, 0)), ("type", DriverTargetType.SteeringWheel));

        var driver = new GameObject("Driver").AddComponent<Animator>();
        var controller = EngineLoop.Load<DriverAnimController>(driver.gameObject,
            ("m_steeringWheelAnimatorReference", reference.AddComponent<Animator>()), ("m_steeringWheelReferenceRadius", 0.18f));
        controller.Setup(car.transform, seat.transform);
        return (driver, controller, shifter);
    }

    /// <summary>
    /// Zero while the pivot stands upright; a forward lean by angle a gives sin(a), and a backward
    /// lean gives a negative value.
    /// </summary>
    static float Tilt(DriverLeverAnimator lever) => Vector3.Dot(lever.pivot.up, Vector3.forward);

    [Fact]
    public void DriverSteersShiftsAndReachesForTheShifter()
    {
        var (driver, controller, shifter) = SeatDriver(0.3f);
        // GetComponentsInChildren lists the driver's own Animator first. Index 1 is the wheel
        // reference that Setup brought under the driver, and its Bone and Grip children are
        // reached below.
        var wheel = driver.GetComponentsInChildren<Animator>()[1];
        // Setup places the driver at the seat's world position.
        Assert.Equal(new Vector3(0, 0.5f, 0), driver.transform.position);
        Assert.True(controller.TrySetupSteeringAngle(450, new RuntimeAnimatorController(), new RuntimeAnimatorController()));

        controller.SetupSteer(-1f);
        EngineLoop.RunFrame(0.05f);
        var wheelState = wheel.GetCurrentAnimatorStateInfo(0);
        Assert.Equal((Animator.StringToHash("WheelRotation"), 1f), (wheelState.shortNameHash, wheelState.normalizedTime));
        Assert.Equal(0.2f, driver.GetCurrentAnimatorStateInfo(0).normalizedTime, 5);
        Assert.Equal(Animator.StringToHash("HeadRotation"), driver.GetCurrentAnimatorStateInfo(3).shortNameHash);
        // The left hand targets the wheel reference's first grip, the one at x = -0.18.
        Assert.Equal(wheel.transform.GetChild(0).GetChild(0).position, driver.GetIKPosition(AvatarIKGoal.LeftHand));

        // The host's clip brings the right hand to the lever; then the lever moves into gear.
        controller.SetupGear(1);
        EngineLoop.RunFrame(0.05f);
        Assert.Equal(Animator.StringToHash("GearSwitch"), driver.GetCurrentAnimatorStateInfo(2).shortNameHash);
        // Sets the parameter the host's clip would drive; six more frames of 0.05 s let the lever
        // lean past 0.3 toward gear 1's forward gate.
        driver.SetFloat(Animator.StringToHash("RightHandGear"), 1f);
        for (var frame = 0; frame < 6; frame++) EngineLoop.RunFrame(0.05f);
        Assert.True(Tilt(shifter) > 0.3f);
        var grip = shifter.pivot.GetChild(0).position;
        // Once in gear, the right-hand IK sits on the lever's grip with full weight.
        Assert.Equal((grip, 1f), (driver.GetIKPosition(AvatarIKGoal.RightHand), driver.GetIKPositionWeight(AvatarIKGoal.RightHand)));
    }

    [Fact]
    public void ShifterOnTheLeftAnimatesTheLeftHandLayer()
    {
        var (driver, _, _) = SeatDriver(0.3f);
        // Layer 1 belongs to the left hand and layer 2 to the right. A shifter at x = 0.3 weights
        // only layer 2, and one at x = -0.3 weights only layer 1.
        Assert.Equal((0f, 1f), (driver.GetLayerWeight(1), driver.GetLayerWeight(2)));
        (driver, _, _) = SeatDriver(-0.3f);
        Assert.Equal((1f, 0f), (driver.GetLayerWeight(1), driver.GetLayerWeight(2)));
        // A car without a steering wheel still gets its shifter set up.
        (driver, _, _) = SeatDriver(-0.3f, wheel: false);
        Assert.Equal((1f, 0f), (driver.GetLayerWeight(1), driver.GetLayerWeight(2)));
    }

    [Fact]
    public void ClampGearKeepsGearsInsideThePattern()
    {
        var lever = Lever(new GameObject("Car"), Vector3.zero, UpDown);
        // With two gate points, gears run from -1 to 1, and noReverse moves the range to 0 to 2. A
        // sequential lever still stops at -1 below but lets 50 through above.
        Assert.Equal((-1, 1), (lever.ClampGear(-5), lever.ClampGear(5)));
        lever.pattern = new LeverPatternData { noReverse = true, points = UpDown.points };
        Assert.Equal((0, 2), (lever.ClampGear(-5), lever.ClampGear(5)));
        lever.pattern = new LeverPatternData { sequential = true, points = UpDown.points };
        Assert.Equal((-1, 50), (lever.ClampGear(-5), lever.ClampGear(50)));
    }

    [Fact]
    public void TransitionEasesToTheGearAndEndsAfterItsDuration()
    {
        var lever = Lever(new GameObject("Car"), Vector3.zero, UpDown);
        // A 0.25 s shift in 0.1 s frames is still moving after 0.2 s and finished after 0.3 s. It
        // ends leaning by the pattern's 20 degrees, so Tilt is sin 20°, about 0.342. After the
        // first frame the lean lies between just above zero and that value.
        lever.ShiftTo(1, 0.25f);
        EngineLoop.RunFrame(0.1f);
        var halfway = Tilt(lever);
        EngineLoop.RunFrame(0.1f);
        Assert.True(lever.InTransition());
        EngineLoop.RunFrame(0.1f);
        Assert.False(lever.InTransition());
        // Tilted by the pattern's angle toward the gear's point.
        Assert.Equal(MathF.Sin(20f * Mathf.Deg2Rad), Tilt(lever), 4);
        Assert.InRange(halfway, 0.01f, Tilt(lever));

        // Toward a point off to the side as well, the pivot's up axis points at it, raised by the cone height.
        var side = Lever(new GameObject("Car"), Vector3.zero, new LeverPatternData { points = new[] { new float2(0.1f, 0.1f) } });
        side.ShiftTo(1, 0.25f);
        for (var frame = 0; frame < 3; frame++) EngineLoop.RunFrame(0.1f);
        // The gate point lies 0.1·√2 from the centre. For the pivot to lean 20 degrees toward it,
        // its up axis must rise by that distance divided by tan 20°, about 0.389.
        var height = 0.1f * MathF.Sqrt(2f) / MathF.Tan(20f * Mathf.Deg2Rad);
        Assert.True((new Vector3(0.1f, height, 0.1f).normalized - side.pivot.up).magnitude < 1e-4f, side.pivot.up.ToString());
    }

    [Fact]
    public void SequentialLeverStepsFromItsLastRequestAndReturnsToCentre()
    {
        // Asking a sequential lever at rest for gear 5 is one step up. The lever leans forward by
        // more than 0.3, and three more frames bring it back upright.
        var lever = Lever(new GameObject("Car"), Vector3.zero, new LeverPatternData { sequential = true, points = UpDown.points });
        lever.ShiftTo(5, 0.25f);
        for (var frame = 0; frame < 3; frame++) EngineLoop.RunFrame(0.1f);
        Assert.True(Tilt(lever) > 0.3f);
        for (var frame = 0; frame < 3; frame++) EngineLoop.RunFrame(0.1f);
        Assert.Equal(0f, Tilt(lever), 4);

        // From 5 to 4 is one step down, so the lever goes to the down gate.
        lever.ShiftTo(4, 0.25f);
        EngineLoop.RunFrame(0.1f);
        Assert.True(Tilt(lever) < 0f);

        // ShiftUp steps up from the last request too, once the lever is back in the centre.
        for (var frame = 0; frame < 6; frame++) EngineLoop.RunFrame(0.1f);
        lever.ShiftUp();
        EngineLoop.RunFrame(0.1f);
        Assert.True(Tilt(lever) > 0f);
    }
}
