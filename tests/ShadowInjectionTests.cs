/*
 * Checks that ShadowRendererInjection hands its renderer to CustomShadowPass.InjectShadows, which
 * records draws into a CommandBuffer that the tests read back. A component is loaded with its
 * serialized fields and run for a frame. Then the recorded commands are inspected, both while the
 * object lives and after it is destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class ShadowInjectionTests
{
    /// <summary>
    /// Each call records into a new buffer, so the returned list holds only the draws injected by
    /// that call.
    /// </summary>
    static List<RecordedCommand> Draws()
    {
        var cmd = new CommandBuffer();
        CustomShadowPass.InjectShadows(cmd);
        return cmd.commands;
    }

    [Fact]
    public void StartedInjectionDrawsItsRendererWithTheShadowPassUntilDestroyed()
    {
        var go = new GameObject("Caster");
        var renderer = go.AddComponent<Renderer>();
        renderer.sharedMaterial = new Material();
        // The named pairs fill the component's serialized fields: the renderer to draw and shadow
        // pass 3, which shows up as the last DrawRenderer argument.
        EngineLoop.Load<ShadowRendererInjection>(go, ("_sample", renderer), ("_shadowPass", 3));
        EngineLoop.RunFrame(0.02f);

        var draw = Assert.Single(Draws(), d => ReferenceEquals(d.args[0], renderer));
        Assert.Equal("DrawRenderer", draw.name);
        Assert.Equal(new object[] { renderer, renderer.sharedMaterial, 0, 3 }, draw.args);

        // Unity's Destroy is deferred to the end of the frame, so a frame is run before checking
        // that the draw is gone.
        Object.Destroy(go);
        EngineLoop.RunFrame(0.02f);
        Assert.DoesNotContain(Draws(), d => ReferenceEquals(d.args[0], renderer));
    }

    [Fact]
    public void InjectionWithoutRendererAddsNothing()
    {
        // The registry is shared across tests, so the count is compared before and after rather
        // than expecting an empty list.
        var before = Draws().Count;
        var go = new GameObject("Empty");
        EngineLoop.Load<ShadowRendererInjection>(go, ("_shadowPass", 2));
        EngineLoop.RunFrame(0.02f);

        Assert.Equal(before, Draws().Count);
        // DestroyImmediate removes the object at once, so it cannot linger in the shared registry
        // for the next test.
        Object.DestroyImmediate(go);
    }
}
