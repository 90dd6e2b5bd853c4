// The start: plays the host's part. It builds in code the objects that a scene would hold, sets
// their serialized fields as scene loading does, runs frames and prints each job's result.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Driver;
using PeldaTo;
using PeldaTo.Data;
using PeldaTo.Splines;
using PelvaLix.Points;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

// Set before anything is loaded, so UOUtility's destroy helpers take the Destroy branch instead of
// DestroyImmediate for the whole run.
Application.isPlaying = true;
// The sections run one after another, each with its own objects; none reads values produced by
// another.
Shadows();
Drift();
Compression();
Components();
Splines();
DriverInCar();

// The local position is set after parenting, so it is relative to the parent's pose rather than to
// world space.
static GameObject Child(string name, GameObject parent, Vector3 localPosition)
{
    var go = new GameObject(name);
    go.transform.parent = parent.transform;
    go.transform.localPosition = localPosition;
    return go;
}

static void Shadows()
{
    var material = new Material { name = "ShadowCaster" };
    var casters = new List<GameObject>();
    // Rock and Tree share one material, and Empty gets no renderer. Its _sample field is therefore
    // loaded as null, and the printed draw list shows how the pass treats such a caster.
    foreach (var (name, pass, withRenderer) in new[] { ("Rock", 1, true), ("Tree", 3, true), ("Empty", 2, false) })
    {
        var go = new GameObject(name);
        casters.Add(go);
        Renderer renderer = null;
        if (withRenderer)
        {
            renderer = go.AddComponent<Renderer>();
            renderer.sharedMaterial = material;
        }
        EngineLoop.Load<ShadowRendererInjection>(go, ("_sample", renderer), ("_shadowPass", pass));
    }
    EngineLoop.RunFrame(0.02f);
    PrintDraws("first");
    // Destroying Tree and then running another frame lets the second print show whether a
    // destroyed caster still yields a draw.
    UnityEngine.Object.Destroy(casters[1]);
    EngineLoop.RunFrame(0.02f);
    PrintDraws("after Tree destroyed");

    static void PrintDraws(string when)
    {
        // A fresh buffer on every call, so each printed count covers only this recording and the
        // two prints do not add up.
        var cmd = new CommandBuffer();
        CustomShadowPass.InjectShadows(cmd);
        Console.WriteLine($"shadow draws, {when}: {cmd.commands.Count}");
        foreach (var draw in cmd.commands)
            Console.WriteLine($"shadow   {draw.name} renderer={draw.args[0]} material={draw.args[1]} submesh={draw.args[2]} pass={draw.args[3]}");
    }
}

static void Drift()
{
    var xds = new RaceXDS();
    // The version comes back as a pointer to a UTF-8 string, which Marshal copies into a managed
    // string.
    Console.WriteLine("drift version: " + Marshal.PtrToStringUTF8(NativeAPI.GetXDSVersion()));
    xds.SetCoordSys(Vector3.right, Vector3.forward, Vector3.up);
    xds.SetSpawnPoint(Vector3.zero, Vector3.forward);
    // Three sectors lie across the track at z = 10, 30 and 50, each spanning x = -5 to 5. Only
    // sector 1 passes true as the fourth argument.
    xds.WriteDriftSector(0, new Vector3(-5, 0, 10), new Vector3(5, 0, 10), false, 1.5f, 5f);
    xds.WriteDriftSector(1, new Vector3(-5, 0, 30), new Vector3(5, 0, 30), true, 1f, 100f);
    xds.WriteDriftSector(2, new Vector3(-5, 0, 50), new Vector3(5, 0, 50), false, 2f, 100f);
    // Reset is called after the axes, spawn point and sectors are written, before any car update.
    xds.Reset();
    // The car drives 1 m a frame along the track, drifting one way, then the other from z = 40.
    for (var frame = 0; frame < 60; frame++)
    {
        // The car sits at z = frame, so the drift side flips at z = 40, between the gates at 30
        // and 50. The car ends at z = 59, past all three gates, with the leader 5 m ahead at z =
        // 64.
        var angle = frame < 40 ? 0.4f : -0.4f;
        xds.SetCarParams(10f, angle, 1f, new Vector3(0, 0, frame));
        xds.SetLeaderParams(0.2f, new Vector3(0, 0, frame + 5));
        // Each update covers 0.1 s while the car moves 1 m, which is 10 m/s, the same 10 passed
        // first to SetCarParams.
        xds.Update(0.1f);
    }
    xds.GetOutput(out var output);
    // drift_state is cast to eRaceXDS_DriftState only so that its name is printed instead of a
    // number.
    Console.WriteLine($"drift current sector {xds.GetCurSector()}, state {(eRaceXDS_DriftState)output.drift_state}, scores {output.drift_cur_scores:F2}, sectors {output.num_drift_sectors}, blank {output.drift_cur_sector_blank}, factor {output.drift_cur_sector_scFactor}");
    for (var i = 0; i < output.num_drift_sectors; i++)
    {
        xds.GetOutputDriftSector(i, out var sector);
        Console.WriteLine($"drift   sector {i}: blank {sector.isblank}, scores {sector.mid_score:F2} of {sector.max_scores}, side changes {sector.sideChangeCount}, scoring time {sector.mid_score_time:F1}s, total time {sector.total_time:F1}s");
    }
}

static void Compression()
{
    var (match5, match6) = Dxt5CompressionHelper.BuildDxtTables();
    // The pairs are read from Dxt1Tables itself, while the entry count and stride come from the
    // buffers BuildDxtTables returned, so the line shows both side by side.
    Console.WriteLine("dxt5 Match5Table: " + string.Join(" ", Dxt1Tables.Match5Table.Take(6).Select(e => $"{e.X}/{e.Y}")) + $" ... ({match5.count} x {match5.stride} bytes)");
    Console.WriteLine("dxt5 Match6Table: " + string.Join(" ", Dxt1Tables.Match6Table.Take(6).Select(e => $"{e.X}/{e.Y}")) + $" ... ({match6.count} x {match6.stride} bytes)");
    var resources = new Dxt5Resources
    {
        Dxt1Compression = new ComputeShader { name = "Dxt1" },
        BC4Compression = new ComputeShader { name = "BC4" },
        Stitch = new ComputeShader { name = "Stitch" },
    };
    var source = new Texture2D(64, 64) { name = "Source" };
    var destination = new Texture2D(64, 64) { name = "Destination" };
    // Set before the compressor is built and put back to 0 after Dispose, so the setting covers
    // only this compression and not later sections.
    QualitySettings.masterTextureLimit = 1;
    var compressor = new Dxt5Compressor(new RenderTargetIdentifier(source), destination, match5, match6, Dxt5CompressionHelper.AllocateCBuffer(), 1, 1, true);
    var cmd = new CommandBuffer();
    compressor.Compress(cmd, ref resources);
    // Dispose records into the same buffer, so whatever it records is included in the count
    // printed below.
    compressor.Dispose(cmd);
    QualitySettings.masterTextureLimit = 0;
    Console.WriteLine($"dxt5 Compress 64x64 with masterTextureLimit 1 recorded {cmd.commands.Count} commands; without the parameter bindings:");
    // Commands whose names start with SetCompute are skipped, leaving the dispatches and other
    // work visible.
    foreach (var command in cmd.commands.Where(c => !c.name.StartsWith("SetCompute")))
        Console.WriteLine("dxt5   " + command);
    // 10 and 6 are not multiples of the 4-pixel DXT block edge, unlike 64.
    Console.WriteLine($"dxt5 lowest GPU mip: 64x64 -> {Dxt5CompressionHelper.CalculateLowesPossibleGPUMip(new int2(64, 64))}, 10x6 -> {Dxt5CompressionHelper.CalculateLowesPossibleGPUMip(new int2(10, 6))}");
}

static void Components()
{
    var red = new Material { name = "Red" };
    var blue = new Material { name = "Blue" };
    var house = new GameObject("House");
    foreach (var (name, material) in new[] { ("Wall", red), ("Roof", red), ("Door", blue) })
        Child(name, house, Vector3.zero).AddComponent<Renderer>().sharedMaterial = material;
    EngineLoop.Load<ColorComponent>(house, ("colors", new[] { new Color(1f, 0.5f, 0f), new Color(0.2f, 0.8f, 0.2f) }), ("colorProperty", "_Color"));
    var emission = EngineLoop.Load<EmissionComponent>(new GameObject("Lamp"), ("duration", 2f), ("luminanceMin", 0.2f), ("luminanceMax", 1f), ("property", "_Emission"));
    // The lamp's renderer is added after the component is loaded but before the first frame runs.
    var lampRenderer = emission.gameObject.AddComponent<Renderer>();
    var crate = new GameObject("Crate", typeof(Rigidbody));
    crate.AddComponent<RigidbodySleep>();
    EngineLoop.RunFrame(0.02f);
    // House has no renderer of its own, so the first three renderers found are Wall, Roof and
    // Door.
    var renderers = house.GetComponentsInChildren<Renderer>();
    foreach (var renderer in renderers.Take(3))
        Console.WriteLine($"components ColorComponent: {renderer.name} uses {renderer.sharedMaterial.name} {renderer.sharedMaterial.GetColor("_Color")}");
    // Distinct keeps one entry per different material, so fewer than three means some renderers
    // still share one. The list is kept to test those materials after House is gone.
    var copies = renderers.Take(3).Select(r => r.sharedMaterial).Distinct().ToList();
    var block = new MaterialPropertyBlock();
    lampRenderer.GetPropertyBlock(block);
    Console.WriteLine($"components EmissionComponent: _Emission = {block.GetVector("_Emission")}");
    Console.WriteLine($"components RigidbodySleep: sleeping {crate.GetComponent<Rigidbody>().IsSleeping()}, component left {crate.GetComponent<RigidbodySleep>() != null}");
    UnityEngine.Object.Destroy(house);
    // Count(m => m) uses UnityEngine.Object's bool conversion, which is false for a destroyed
    // object. It therefore counts only the material copies still alive.
    Console.WriteLine($"components ColorComponent destroyed: material copies alive {copies.Count(m => m)} of {copies.Count}");

    // Every text is hashed with both encodings. The first text is plain ASCII and the second is
    // not, so only the second can tell the encodings apart.
    foreach (var text in new[] { "PeldaTo", "Ünïcode" })
        foreach (var encoding in new[] { JenkHashInputEncoding.UTF8, JenkHashInputEncoding.ASCII })
            Console.WriteLine($"components JenkHash(\"{text}\", {encoding}) = {new JenkHash(text, encoding).hashHex}");

    var list = ListPool<int>.Get();
    list.Add(7);
    ListPool<int>.Release(list);
    // Both Gets run left to right inside one interpolation. The first takes the released list
    // back, and the second is asked to return a cleared list.
    Console.WriteLine($"components ListPool: same list back {ReferenceEquals(list, ListPool<int>.Get())}, cleared on request {ListPool<int>.Get(true).Count == 0}");
    ListPool<int>.Release(list);
    ListPool<int>.Release(list);

    // Capacity 8 with three items, so the printed array length shows whether Extract hands back
    // the backing store or a trimmed copy. Writing element 0 and reading numbers[0] tests the same
    // thing.
    var numbers = new List<int>(8) { 1, 2, 3 };
    var backing = PeldaTo.NoAllocHelpers.Extract(numbers);
    backing[0] = 42;
    Console.WriteLine($"components NoAllocHelpers.Extract: array length {backing.Length}, list[0] after writing the array {numbers[0]}");

    var root = new GameObject("Root");
    root.transform.position = new Vector3(5, 0, 0);
    // Create resets the local position to zero under Root, so Made's world position is Root's, (5,
    // 0, 0).
    var made = UOUtility.Create("Made", root, typeof(DummyObject));
    // The copy is cloned under Root and has its local pose reset, leaving Root with two children.
    var copy = UOUtility.Instantiate(made, root.transform);
    Console.WriteLine($"components UOUtility: {made.name} at {made.transform.position}, {copy.name} with DummyObject {copy.GetComponent<DummyObject>() != null}, children {root.transform.childCount}");
    // With Application.isPlaying set, DestroyChildren calls Destroy, which Unity defers to the end
    // of the frame. The prints before and after RunFrame show the children still present and then
    // gone.
    UOUtility.DestroyChildren(root);
    Console.WriteLine($"components UOUtility.DestroyChildren while playing: alive {(bool)made}, children until the frame ends {root.transform.childCount}");
    EngineLoop.RunFrame(0.02f);
    Console.WriteLine($"components UOUtility.DestroyChildren after the frame: children {root.transform.childCount}");

    var mesh = new Mesh
    {
        vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) },
        normals = new[] { Vector3.forward, Vector3.forward, Vector3.forward },
        triangles = new[] { 0, 1, 2 },
    };
    // The x scale of -2 mirrors the triangle, which reverses its winding. The printed triangle
    // indices show how SourceMesh deals with that.
    var moved = SourceMesh.Build(mesh).Rotate(Quaternion.Euler(new Vector3(0, 0, 90))).Scale(-2, 1, 1).Translate(1, 0, 0);
    Console.WriteLine($"components SourceMesh: vertices {string.Join(" ", moved.vertices.Select(v => v.position))}, triangles {string.Join(",", moved.triangles)}, minX {moved.minX:F2}, length {moved.length:F2}");

    var authoring = new GameObject("Authoring");
    foreach (var type in new[] { typeof(DummyObject), typeof(SplineCompositionAuthoring), typeof(EditorBehaviourUpdater), typeof(SplineAuthoring), typeof(SplineKitAuthoring), typeof(BendMesh) })
        authoring.AddComponent(type);
    // entities can be null on a new PlacementData, and then ?. and ?? print 0.
    Console.WriteLine($"components authoring components added: {authoring.GetComponentsInChildren<MonoBehaviour>().Length}, PlacementData entities {new PlacementData().entities?.Length ?? 0}");
}

static void Splines()
{
    // Four points zig-zag along x from 0 to 30, with z alternating between 0 and 5. Each chord is
    // √125 ≈ 11.18, so any curve through the four points is at least about 33.54 long.
    var points = new[] { new float3(0, 0, 0), new float3(10, 0, 5), new float3(20, 0, 0), new float3(30, 0, 5) };
    // Every point's in and out handles lie 3 m behind and ahead of it along x.
    var handle = new float3(3, 0, 0);
    var data = new SplineData
    {
        name = "Road",
        points = points,
        inPoints = points.Select(p => p - handle).ToArray(),
        outPoints = points.Select(p => p + handle).ToArray(),
    };
    var spline = new BezierSplineHandler();
    spline.Setup(data);
    Console.WriteLine($"splines Bezier open length {spline.length:F3}");

    var adaptive = new NativeList<float4>(Allocator.Persistent);
    spline.Sample(1f, 5f, 5f, adaptive);
    // Exactly four samples are read; indexing past Length throws IndexOutOfRangeException from the
    // NativeArray index check.
    Console.WriteLine($"splines Bezier adaptive samples {adaptive.Length}: " + string.Join(" ", Enumerable.Range(0, 4).Select(i => adaptive[i])));
    adaptive.Dispose();

    var interval = new NativeList<SplineSample>(Allocator.Persistent);
    // Complete must come before the list is read; with the stub job system the job has already run
    // when it is scheduled.
    spline.Sample(1f, 5f, 5f, 5f, 20f, interval).Complete();
    // Reading the first and last entries assumes at least one sample; an empty list would throw
    // here.
    Console.WriteLine($"splines Bezier interval 5..20: {interval.Length} samples from {interval[0].position} to {interval[interval.Length - 1].position}, first tangent {interval[0].tangent}");
    interval.Dispose();

    foreach (var distance in new[] { 5f, 25f })
    {
        spline.Sample(distance, out float3 position);
        Console.WriteLine($"splines Bezier position at {distance}: {position}");
    }

    var distances = new NativeArray<float>(3, Allocator.Persistent);
    // The batch asks for distances 0, 10 and 20.
    for (var i = 0; i < 3; i++) distances[i] = i * 10f;
    var positions = new NativeArray<float3>(3, Allocator.Persistent);
    var tangents = new NativeArray<float3>(3, Allocator.Persistent);
    var normals = new NativeArray<float3>(3, Allocator.Persistent);
    spline.Sample(distances, positions, tangents, normals).Complete();
    for (var i = 0; i < 3; i++)
        Console.WriteLine($"splines Bezier batch at {distances[i]}: position {positions[i]}, tangent {tangents[i]}, normal {normals[i]}");
    distances.Dispose(); positions.Dispose(); tangents.Dispose(); normals.Dispose();

    var nearest = new NativeArray<FineNearestResult>(1, Allocator.Persistent);
    spline.FindNearest(new float3(15, 0, 6), nearest).Complete();
    Console.WriteLine($"splines Bezier nearest to (15, 0, 6): segment {nearest[0].segmentIndex} time {nearest[0].segmentTime:F3} distance {nearest[0].distance:F3} position {nearest[0].position}");
    nearest.Dispose();
    spline.Dispose();

    // The same SplineData is reused, so only the loop flag differs between the two lengths. It is
    // set back to false before the Catmull-Rom part.
    data.loop = true;
    var looped = new BezierSplineHandler();
    looped.Setup(data);
    Console.WriteLine($"splines Bezier looped length {looped.length:F3}");
    looped.Dispose();

    data.loop = false;
    var catmullRom = new CatmullRomSplineHandler();
    catmullRom.Initialize(data, 0.5f, 0f);
    var list = new List<float3>();
    catmullRom.Sample(8f, list);
    var nativeList = new NativeList<float3>(Allocator.Persistent);
    // The same spacing fills both a List and a NativeList, so their printed counts and values can
    // be compared.
    catmullRom.Sample(8f, nativeList);
    Console.WriteLine($"splines Catmull-Rom List samples {list.Count}: " + string.Join(" ", list));
    Console.WriteLine($"splines Catmull-Rom NativeList samples {nativeList.Length}: " + string.Join(" ", Enumerable.Range(0, nativeList.Length).Select(i => nativeList[i])));
    catmullRom.Sample(1, 0.5f, out float3 middle);
    Console.WriteLine($"splines Catmull-Rom segment 1 at 0.5: {middle}");
    nativeList.Dispose();
    catmullRom.Dispose();
}

static void DriverInCar()
{
    var car = new GameObject("Car");
    // The seat is 0.4 m left of the car's centre. The wheel above it shares that x and sits 0.5 m
    // higher and 0.5 m ahead.
    var seat = Child("Seat", car, new Vector3(-0.4f, 0.5f, 0f));
    var wheel = Child("SteeringWheel", car, new Vector3(-0.4f, 1f, 0.5f));
    // The radius 0.18 equals the grip offsets on the reference wheel and
    // m_steeringWheelReferenceRadius below.
    EngineLoop.Load<DriverSteeringWheel>(wheel, ("m_radius", 0.18f), ("m_offset", 0.02f));

    // Builds lever, pivot and grip as a chain, with the grip 0.15 m above the pivot. The target
    // animator and the lever animator sit on the lever object, and the IK target sits on the grip.
    DriverLeverAnimator Lever(string name, Vector3 position, DriverTargetType type, LeverPatternData pattern)
    {
        var lever = Child(name, car, position);
        var pivot = Child(name + "Pivot", lever, Vector3.zero);
        var grip = Child(name + "Grip", pivot, new Vector3(0, 0.15f, 0));
        EngineLoop.Load<DriverIKTarget>(grip, ("type", type), ("hand", DriverLimbType.Auto));
        EngineLoop.Load<DriverTargetAnimator>(lever, ("target", type));
        return EngineLoop.Load<DriverLeverAnimator>(lever, ("pattern", pattern), ("pivot", pivot.transform), ("angle", 20f));
    }

    var shifter = Lever("Shifter", new Vector3(0f, 0.6f, 0.3f), DriverTargetType.Shifter,
        new LeverPatternData { points = new[] { new float2(-0.05f, -0.05f), new float2(-0.05f, 0.05f), new float2(-0.05f, -0.05f), new float2(0.05f, 0.05f) } });
    var handbrake = Lever("Handbrake", new Vector3(0f, 0.5f, 0f), DriverTargetType.Handbrake,
        new LeverPatternData { noReverse = true, points = new[] { new float2(0f, 0.1f) } });

    // The steering-wheel reference: an animated wheel bone with a grip target on either side.
    var reference = new GameObject("WheelReference");
    var referenceAnimator = reference.AddComponent<Animator>();
    var bone = Child("WheelBone", reference, Vector3.zero);
    // The grips sit 0.18 m either side of the bone, the same as the reference radius passed to the
    // controller.
    EngineLoop.Load<DriverIKTarget>(Child("GripL", bone, new Vector3(-0.18f, 0, 0)), ("type", DriverTargetType.SteeringWheel));
    EngineLoop.Load<DriverIKTarget>(Child("GripR", bone, new Vector3(0.18f, 0, 0)), ("type", DriverTargetType.SteeringWheel));

    var driver = new GameObject("Driver");
    var animator = driver.AddComponent<Animator>();
    var controller = EngineLoop.Load<DriverAnimController>(driver, ("m_steeringWheelAnimatorReference", referenceAnimator), ("m_steeringWheelReferenceRadius", 0.18f));
    // Index 1 skips Driver's own Animator, which GetComponentsInChildren lists first. This needs a
    // second Animator under Driver once the controller has loaded, and throws otherwise.
    var wheelAnimator = driver.GetComponentsInChildren<Animator>()[1];
    controller.Setup(car.transform, seat.transform);
    controller.TrySetupSteeringAngle(450, new RuntimeAnimatorController { name = "Driver450" }, new RuntimeAnimatorController { name = "Wheel450" });
    // The printed weights are for layers 1 and 2, the left and right hand; the stub Animator gives
    // 0 for any layer other than 0 that was never set.
    Console.WriteLine($"driver driver seated at {driver.transform.position}, controllers {animator.runtimeAnimatorController} / {wheelAnimator.runtimeAnimatorController}, hand layer weights L {animator.GetLayerWeight(1)} R {animator.GetLayerWeight(2)}");

    var rightHandGear = Animator.StringToHash("RightHandGear");
    var layer = 2;
    for (var frame = 0; frame < 48; frame++)
    {
        // Steer is +1 for frames 0–5, -1 for 6–11 and 0 after. Gear goes 0, then 1 from frame 12,
        // then 2 from frame 24. The handbrake is held for frames 36–41.
        controller.SetupSteer(frame < 6 ? 1f : frame < 12 ? -1f : 0f);
        var gear = frame < 12 ? 0 : frame < 24 ? 1 : 2;
        controller.SetupGear(gear);
        controller.SetupHandbrake(frame >= 36 && frame < 42 ? 1f : 0f);
        // The host plays the hand clips: the gear switch reaches the lever and returns, the
        // handbrake clip holds the lever, and the release brings the hand back.
        var state = animator.GetCurrentAnimatorStateInfo(layer);
        // The time advances by 0.2 each frame. Play with the same hash and an explicit time
        // changes only the time, leaving the state the controller chose.
        var time = state.normalizedTime + 0.2f;
        animator.Play(state.shortNameHash, layer, time);
        // For GearSwitch the weight is sin(πt), which is 0.59 at t = 0.2, 1 at t = 0.5 and back to
        // 0 at t = 1. Past 1 the sine turns negative, which Max clamps to 0. HandbrakeIn reaches 1
        // at t = 0.5 and HandbrakeOut reaches 0 at t = 0.5.
        var weight = state.shortNameHash == Animator.StringToHash("GearSwitch") ? MathF.Max(0f, MathF.Sin(MathF.PI * time))
            : state.shortNameHash == Animator.StringToHash("HandbrakeIn") ? MathF.Min(1f, 2f * time)
            : state.shortNameHash == Animator.StringToHash("HandbrakeOut") ? MathF.Max(0f, 1f - 2f * time) : 0f;
        animator.SetFloat(rightHandGear, weight);
        // 48 frames of 0.05 s cover 2.4 s.
        EngineLoop.RunFrame(0.05f);
        // Prints every third frame: 2, 5, 8 and so on up to 47.
        if (frame % 3 == 2)
            Console.WriteLine($"driver frame {frame}: wheel time {wheelAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime:F2}, head time {animator.GetCurrentAnimatorStateInfo(3).normalizedTime:F2}, "
                + $"shifter angle {LeverAngle(shifter):F1}, handbrake angle {LeverAngle(handbrake):F1}, gear {gear}, "
                + $"IK L {animator.GetIKPosition(AvatarIKGoal.LeftHand)} R {animator.GetIKPosition(AvatarIKGoal.RightHand)} (weight {animator.GetIKPositionWeight(AvatarIKGoal.RightHand):F2})");
    }

    // Gives the angle between the pivot's and the lever's up axes, in degrees. The clamp keeps a
    // dot product that rounding pushes just past ±1 from making Acos return NaN.
    static float LeverAngle(DriverLeverAnimator lever) =>
        MathF.Acos(Math.Clamp(Vector3.Dot(lever.pivot.up, lever.transform.up), -1f, 1f)) * Mathf.Rad2Deg;
}
