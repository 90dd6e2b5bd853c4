/*
 * Exercises BezierSplineHandler and CatmullRomSplineHandler on splines built from hand-picked
 * points whose expected positions can be worked out by hand. Each handler is set up from
 * SplineData, sampled through its synchronous, batched, adaptive and interval calls, then
 * disposed. Native containers are allocated Persistent and freed by using blocks. Jobs are
 * completed before their output is read.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaTo.Data;
using PeldaTo.Splines;
using Unity.Collections;
using Unity.Mathematics;
using Xunit;

public class SplineTests
{
    /// <summary>
    /// Segment i runs from points[i] through points[i] + handle and points[i+1] - handle to
    /// points[i+1]. For spacing 9 and handle 3 that gives x 0, 3, 6, 9.
    /// </summary>
    static SplineData Data(float3 handle, params float3[] points) => new SplineData
    {
        points = points,
        inPoints = points.Select(p => p - handle).ToArray(),
        outPoints = points.Select(p => p + handle).ToArray(),
    };

    // Three straight segments of 9 along x with handles at their thirds, so a point's parameter
    // and its distance grow together and the position at distance d is (d, 0, 0).
    static SplineData Straight() => Data(new float3(3, 0, 0), new float3(0, 0, 0), new float3(9, 0, 0), new float3(18, 0, 0), new float3(27, 0, 0));

    /// <summary>
    /// Same handles, but z alternates 0 and 5, so every segment bends and its length exceeds its x
    /// span.
    /// </summary>
    static SplineData Curved() => Data(new float3(3, 0, 0), new float3(0, 0, 0), new float3(10, 0, 5), new float3(20, 0, 0), new float3(30, 0, 5));

    static void Near(float3 expected, float3 actual, float tolerance = 1e-3f) =>
        Assert.True(math.distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

    static NativeArray<float> Distances(params float[] at)
    {
        var distances = new NativeArray<float>(at.Length, Allocator.Persistent);
        for (var i = 0; i < at.Length; i++) distances[i] = at[i];
        return distances;
    }

    /// <summary>
    /// Besides returning positions, checks that every tangent points toward +x, even when the
    /// distance lies past the end.
    /// </summary>
    static float3[] Batch(BezierSplineHandler spline, params float[] at)
    {
        using var distances = Distances(at);
        using var positions = new NativeArray<float3>(at.Length, Allocator.Persistent);
        using var tangents = new NativeArray<float3>(at.Length, Allocator.Persistent);
        using var normals = new NativeArray<float3>(at.Length, Allocator.Persistent);
        spline.Sample(distances, positions, tangents, normals).Complete();
        Assert.All(tangents.ToArray(), t => Assert.True(t.x > 0));
        return positions.ToArray();
    }

    [Fact]
    public void BezierSetupMeasuresAndEveryKindOfSampleLiesOnTheCurve()
    {
        var spline = new BezierSplineHandler();
        spline.Setup(Straight());
        // Three segments of 9 give 27, compared to 3 decimal places.
        Assert.Equal(27f, spline.length, 3);

        foreach (var distance in new[] { 4f, 13f, 20f })
        {
            spline.Sample(distance, out float3 position);
            Near(new float3(distance, 0, 0), position);
        }
        var batch = Batch(spline, 0f, 13f, 20f);
        Near(new float3(13, 0, 0), batch[1]);
        Near(new float3(20, 0, 0), batch[2]);

        using var interval = new NativeList<SplineSample>(Allocator.Persistent);
        // Per the next test's comment, the first three arguments are minimum chord 1, maximum
        // chord 5 and a 5 degree turn. The last two bound the interval, as the first and last
        // positions at x 5 and 20 confirm.
        spline.Sample(1f, 5f, 5f, 5f, 20f, interval).Complete();
        Near(new float3(5, 0, 0), interval[0].position);
        Near(new float3(20, 0, 0), interval[interval.Length - 1].position);
        for (var i = 1; i < interval.Length; i++) Assert.True(interval[i].position.x > interval[i - 1].position.x);

        using var nearest = new NativeArray<FineNearestResult>(1, Allocator.Persistent);
        // The query sits 3 above x 12, which falls in the second segment, spanning 9 to 18, hence
        // index 1. Distance is checked to 1 decimal place and position within 0.1.
        spline.FindNearest(new float3(12, 3, 0), nearest).Complete();
        Assert.Equal(1, nearest[0].segmentIndex);
        Assert.Equal(12f, nearest[0].distance, 1);
        Near(new float3(12, 0, 0), nearest[0].position, 0.1f);
        spline.Dispose();
    }

    [Fact]
    public void AdaptiveSamplesAddPointsWhereTheCurveBends()
    {
        // Chords between minDistance 1 and maxDistance 20 are split only where the curve turns by
        // more than 5 degrees, in the whole curve and in an interval of it.
        (int whole, int interval) Count(SplineData data)
        {
            var spline = new BezierSplineHandler();
            spline.Setup(data);
            using var samples = new NativeList<float4>(Allocator.Persistent);
            spline.Sample(1f, 20f, 5f, samples);
            using var interval = new NativeList<SplineSample>(Allocator.Persistent);
            spline.Sample(1f, 20f, 5f, 5f, 20f, interval).Complete();
            spline.Dispose();
            // The w component rises strictly and ends at 3, the segment count, while xyz ends on
            // the last point.
            for (var i = 1; i < samples.Length; i++) Assert.True(samples[i].w > samples[i - 1].w);
            Assert.Equal(3f, samples[samples.Length - 1].w);
            Near(data.points[3], new float3(samples[samples.Length - 1].x, samples[samples.Length - 1].y, samples[samples.Length - 1].z));
            return (samples.Length, interval.Length);
        }

        // Each covered segment's start and middle, and the end: the curved interval covers two
        // segments, so it starts from 5.
        Assert.Equal((7, 7), Count(Straight()));
        var curved = Count(Curved());
        // Bending adds points, so the curved counts must exceed the straight minimum.
        Assert.True(curved.whole > 7 && curved.interval > 5, curved.ToString());
    }

    [Fact]
    public void LoopedSplineClosesWithOneMoreSegmentAndBatchClampsPastTheEnd()
    {
        var open = new BezierSplineHandler();
        open.Setup(Straight());
        // Distance 40 exceeds the length 27, so the sample is held at the last point.
        Near(new float3(27, 0, 0), Batch(open, 40f)[0]);
        open.Dispose();

        var data = Straight();
        data.loop = true;
        var looped = new BezierSplineHandler();
        looped.Setup(data);
        // Looping adds a segment from (27,0,0) back to the origin, at least 27 long, so the total
        // exceeds 40.
        Assert.True(looped.length > 40f);
        using var distances = Distances(looped.length);
        using var positions = new NativeArray<float3>(1, Allocator.Persistent);
        // Sampling at the full looped length wraps to the first point.
        looped.Sample(distances, positions).Complete();
        Near(float3.zero, positions[0]);
        looped.Dispose();
    }

    [Fact]
    public void UninitializedOrDisposedHandlersReturnEarly()
    {
        var spline = new BezierSplineHandler();
        // A single point forms no segment, so sampling returns early and leaves zero output.
        spline.Setup(Data(float3.zero, new float3(1, 2, 3)));
        spline.Sample(5f, out float3 position);
        Assert.Equal(float3.zero, position);
        using var samples = new NativeList<float4>(Allocator.Persistent);
        spline.Sample(1f, 5f, 5f, samples);
        Assert.Equal(0, samples.Length);

        spline.Setup(Straight());
        // After Dispose the handler again returns early, even though Setup had succeeded.
        spline.Dispose();
        spline.Sample(5f, out position);
        Assert.Equal(float3.zero, position);
    }

    [Fact]
    public void CatmullRomSamplesEvenStepsThroughItsPointsIntoBothListKinds()
    {
        var data = Curved();
        var catmullRom = new CatmullRomSplineHandler();
        // The second argument is alpha, as the uniform case below shows.
        catmullRom.Initialize(data, 0.5f, 0f);
        var list = new List<float3>();
        catmullRom.Sample(8f, list);
        using var nativeList = new NativeList<float3>(Allocator.Persistent);
        catmullRom.Sample(8f, nativeList);

        Assert.True(list.Count >= 5);
        // Both list overloads must yield the same points in the same order.
        Assert.Equal(list, nativeList.AsArray().ToArray());
        Near(data.points[0], list[0]);
        Near(data.points[3], list[list.Count - 1]);
        // Segment 1 at local parameter 0 lands on points[1].
        catmullRom.Sample(1, 0f, out float3 segmentStart);
        Near(data.points[1], segmentStart);
        catmullRom.Dispose();

        var single = new CatmullRomSplineHandler();
        single.Initialize(Data(float3.zero, new float3(1, 2, 3)), 0.5f, 0f);
        using var empty = new NativeList<float3>(Allocator.Persistent);
        single.Sample(8f, list = new List<float3>());
        single.Sample(8f, empty);
        Assert.Equal((0, 0), (list.Count, empty.Length));

        // Alpha 0 is the uniform form: halfway along a middle segment lies (9 p1 + 9 p2 - p0 - p3) / 16.
        var uneven = new[] { new float3(0, 0, 0), new float3(1, 0, 0), new float3(10, 0, 5), new float3(11, 0, 4) };
        var uniform = new CatmullRomSplineHandler();
        uniform.Initialize(Data(float3.zero, uneven), 0f, 0f);
        uniform.Sample(1, 0.5f, out float3 middle);
        // Here (9 (1,0,0) + 9 (10,0,5) - (0,0,0) - (11,0,4)) / 16 = (5.5, 0, 2.5625).
        Near((9 * uneven[1] + 9 * uneven[2] - uneven[0] - uneven[3]) / 16, middle);
        uniform.Dispose();
    }
}
