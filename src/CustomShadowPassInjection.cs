/*
 * Calling InjectShadows raises a static event with the shadow-map command buffer;
 * ShadowRendererInjection components subscribe between Start and OnDestroy and add a draw of their
 * renderer to it.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using JetBrains.Annotations;

public static class CustomShadowPass
{
    public static event System.Action<CommandBuffer> OnShadowAtlasRendering;

    [UsedImplicitly]
    [Preserve]
    public static void InjectShadows(CommandBuffer cmd)
    {
        // Here we can add the object drawing that is meant for shadowmapping.
        OnShadowAtlasRendering?.Invoke(cmd);
    }
}

public class ShadowRendererInjection : MonoBehaviour
{
    [SerializeField] private Renderer _sample;

    // Notice that the pass prototype may be different to what you have in your own shader.
    [SerializeField] private int _shadowPass;

    private void Start()
    {
        CustomShadowPass.OnShadowAtlasRendering += OnShadowInjection;
    }

    private void OnDestroy()
    {
        // Removing the handler stops the static event from keeping this destroyed component
        // reachable and calling it.
        CustomShadowPass.OnShadowAtlasRendering -= OnShadowInjection;
    }

    private void OnShadowInjection(CommandBuffer cmd)
    {
        // The pass can be added to the shadow drawing command buffer.
        if (!_sample) return;

        // The renderer's shared material is drawn (submesh 0) using pass index _shadowPass of its shader.
        cmd.DrawRenderer(_sample, _sample.sharedMaterial, 0, _shadowPass);
    }

}
