using System;
using System.Collections.Generic;
using System.Linq;
using PeldaTo;
using PeldaTo.Splines;
using UnityEngine;
using Xunit;

public class ComponentTests
{
    [Fact]
    public void ColorComponentTintsSharedMaterialCopiesAndDestroysThem()
    {
        var red = new Material { name = "Red" };
        var blue = new Material { name = "Blue" };
        var house = new GameObject("House");
        // The last part has no material yet, which the others' tint must not depend on.
        var renderers = new[] { red, red, blue, null }.Select(m =>
        {
            var renderer = Host.Child("Part", house, Vector3.zero).AddComponent<Renderer>();
            renderer.sharedMaterial = m;
            return renderer;
        }).ToArray();
        var colors = new[] { new Color(1f, 0.5f, 0f), new Color(0f, 0.5f, 1f) };
        EngineLoop.Load<ColorComponent>(house, ("colors", colors), ("colorProperty", "_Color"));
        EngineLoop.RunFrame(0.02f);

        // One frame after loading, each distinct shared material has been swapped for a single
        // copy. The two red parts share one copy and blue gets another. Both copies carry the same
        // one of the two given colors, the originals keep the default color, and the part with no
        // material stays null.
        var copies = renderers.Select(r => r.sharedMaterial).ToArray();
        Assert.Same(copies[0], copies[1]);
        Assert.NotSame(red, copies[0]);
        Assert.NotSame(copies[0], copies[2]);
        Assert.Contains(copies[0].GetColor("_Color"), colors);
        Assert.Equal(copies[0].GetColor("_Color"), copies[2].GetColor("_Color"));
        Assert.Equal(default, red.GetColor("_Color"));
        Assert.Null(copies[3]);

        // Destroying the house takes the material copies with it, so Unity's bool test on them is
        // false, while the two originals are still alive.
        UnityEngine.Object.Destroy(house);
        Assert.False(copies[0] || copies[2]);
        Assert.True(red && blue);
    }

    [Fact]
    public void EmissionComponentSetsItsVectorThroughAPropertyBlock()
    {
        var lamp = new GameObject("Lamp");
        var renderer = lamp.AddComponent<Renderer>();
        EngineLoop.Load<EmissionComponent>(lamp, ("duration", 2f), ("luminanceMin", 0.2f), ("luminanceMax", 1f), ("property", "_Emission"));

        // The block is read back without running a frame, so the component writes it while
        // loading; only y may vary, within 0 to 1.
        var block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        var emission = block.GetVector("_Emission");
        Assert.Equal((0.5f, 0.4f, 0.1f), (emission.x, emission.z, emission.w));
        Assert.InRange(emission.y, 0f, 1f);
        UnityEngine.Object.DestroyImmediate(lamp);
    }

    [Fact]
    public void RigidbodySleepPutsTheBodyToSleepAndRemovesItself()
    {
        var crate = new GameObject("Crate", typeof(Rigidbody));
        crate.AddComponent<RigidbodySleep>();
        // One frame is enough for the component to put the body to sleep and remove itself from
        // the object.
        EngineLoop.RunFrame(0.02f);

        Assert.True(crate.GetComponent<Rigidbody>().IsSleeping());
        Assert.Null(crate.GetComponent<RigidbodySleep>());
        UnityEngine.Object.DestroyImmediate(crate);
    }

    [Fact]
    public void JenkHashHashesTheBytesOfTheChosenEncoding()
    {
        var hash = new JenkHash("a", JenkHashInputEncoding.UTF8);
        // hashHex is hashUint written as 0x followed by eight upper-case hex digits.
        Assert.Equal((0xCA2E9442u, "0xCA2E9442"), (hash.hashUint, hash.hashHex));
        // Non-ASCII text: UTF-8 hashes its two bytes, ASCII hashes '?'.
        Assert.Equal(0xAE8600EFu, JenkHash.ComputeHash("é", JenkHashInputEncoding.UTF8));
        Assert.Equal(0x7FB4FF58u, JenkHash.ComputeHash("é", JenkHashInputEncoding.ASCII));
    }

    [Fact]
    public void ListPoolReusesReleasedListsAndLogsADoubleRelease()
    {
        // Release empties the list before pooling it, so the next Get hands back the same list,
        // now empty.
        var list = ListPool<ComponentTests>.Get();
        list.Add(this);
        ListPool<ComponentTests>.Release(list);
        Assert.Same(list, ListPool<ComponentTests>.Get(true));
        Assert.Empty(list);

        // The list is released once normally; releasing it again while it is still pooled is
        // reported in the console log.
        ListPool<ComponentTests>.Release(list);
        var log = Host.Console(() => ListPool<ComponentTests>.Release(list));
        Assert.Contains("already released to pool", log);
    }

    [Fact]
    public void ExtractReturnsTheListsBackingArray()
    {
        // With capacity 8 and Count 3, the returned array has length 8, not 3. Writing into it
        // changes the list, so it is the list's own storage rather than a copy.
        var numbers = new List<int>(8) { 1, 2, 3 };
        var backing = PeldaTo.NoAllocHelpers.Extract(numbers);
        backing[0] = 42;
        Assert.Equal((8, 42), (backing.Length, numbers[0]));
    }

    [Fact]
    public void UOUtilityPlacesObjectsAndDestroysByPlayMode()
    {
        var root = new GameObject("Root");
        root.transform.position = new Vector3(5, 0, 0);
        // Create parents the new object under root and places it at root's position, (5,0,0).
        // Instantiate with root's transform adds a second child carrying the DummyObject
        // component.
        var made = UOUtility.Create("Made", root, typeof(DummyObject));
        var copy = UOUtility.Instantiate(made, root.transform);
        Assert.Equal(new Vector3(5, 0, 0), made.transform.position);
        Assert.NotNull(copy.GetComponent<DummyObject>());
        Assert.Equal(2, root.transform.childCount);

        // In play mode the children test false at once but stay in the hierarchy until the frame
        // runs; in edit mode DestroyChildren removes them immediately.
        Application.isPlaying = true;
        try { UOUtility.DestroyChildren(root); }
        finally { Application.isPlaying = false; }
        Assert.False(made || copy);
        Assert.Equal(2, root.transform.childCount);
        EngineLoop.RunFrame(0.02f);
        Assert.Equal(0, root.transform.childCount);

        UOUtility.Create("Edited", root);
        UOUtility.DestroyChildren(root);
        Assert.Equal(0, root.transform.childCount);
        UOUtility.Destroy(root);
        Assert.False(root);
    }

    [Fact]
    public void SourceMeshTransformsVerticesAndReversesMirroredTriangles()
    {
        var mesh = new Mesh
        {
            vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) },
            normals = new[] { Vector3.forward, Vector3.forward, Vector3.forward },
            triangles = new[] { 0, 1, 2 },
        };
        // Scaling x by -2 takes (0,0,0),(1,0,0),(0,1,0) to (0,0,0),(-2,0,0),(0,1,0), and moving 1
        // along x gives (1,0,0),(-1,0,0),(1,1,0). The x extent then runs from -1 to 1, so minX is
        // -1 and length is 2. The single mirror flips the winding, so 0,1,2 becomes 1,0,2.
        var mirrored = SourceMesh.Build(mesh).Scale(-2, 1, 1).Translate(1, 0, 0);
        Assert.Equal(new[] { new Vector3(1, 0, 0), new Vector3(-1, 0, 0), new Vector3(1, 1, 0) }, mirrored.vertices.Select(v => v.position));
        Assert.Equal(new[] { 1, 0, 2 }, mirrored.triangles);
        Assert.Equal((-1f, 2f), (mirrored.minX, mirrored.length));
        // Two negative axes mirror twice, so the winding stays as it was.
        Assert.Equal(new[] { 0, 1, 2 }, SourceMesh.Build(mesh).Scale(-1, -1, 1).triangles);

        // A 90 degree turn about z takes (1,0,0) to (0,1,0), checked within 1e-5.
        var rotated = SourceMesh.Build(mesh).Rotate(Quaternion.Euler(new Vector3(0, 0, 90)));
        Assert.True((rotated.vertices[1].position - new Vector3(0, 1, 0)).magnitude < 1e-5f);
    }

    [Fact]
    public void AuthoringAndEditorComponentsCanBeAdded()
    {
        var authoring = new GameObject("Authoring");
        // Each type must come back from AddComponent as an instance of itself, and BendMesh must
        // also expose IMergeableGeometry.
        foreach (var type in new[] { typeof(DummyObject), typeof(SplineCompositionAuthoring), typeof(EditorBehaviourUpdater), typeof(SplineAuthoring), typeof(SplineKitAuthoring), typeof(BendMesh) })
            Assert.IsType(type, authoring.AddComponent(type));
        Assert.IsAssignableFrom<PeldaTo.CommonTypes.IMergeableGeometry>(authoring.GetComponent<BendMesh>());
        UnityEngine.Object.DestroyImmediate(authoring);
    }
}
