/*
 * Gives each renderer under this object one randomly seeded vector through a
 * MaterialPropertyBlock, so no material copies are made. The block is rebuilt on Start, OnEnable
 * and OnValidate, and each rebuild draws a new random value.
 */
using UnityEngine;
 
[ExecuteInEditMode]
public class EmissionComponent : MonoBehaviour
{
    public float duration;
    public float luminanceMin;
    public float luminanceMax;
    public string property;
 
    /// <summary>
    /// For luminanceMin 0.2 and luminanceMax 1.0, z = 0.4 and w = 0.1.
    /// </summary>
    private Vector4 GetParams()
    {
        Vector4 shaderParams = new Vector4();
        shaderParams.x = 1.0f / duration;
        shaderParams.y = Random.value;
        shaderParams.z = (luminanceMax - luminanceMin) * 0.5f;
        shaderParams.w = luminanceMin * 0.5f;
        return shaderParams;
    }
    
    private void Start()
    {
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetVector(property, GetParams());
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        for (int i = 0, n = renderers.Length; i < n; i++)
        {
            renderers[i].SetPropertyBlock(block);
        }
    }
 
    private void OnValidate()
    {
        Start();
    }
 
    private void OnEnable()
    {
        Start();
    }
}
