/*
 * Gives every renderer under this object a tint picked at random from colors, written into the
 * shader color named by colorProperty on copies of their materials. Start makes the copies and
 * swaps them in. OnDestroy destroys whatever materials the renderers hold at that point, but only
 * if Start has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 
[ExecuteInEditMode]
public class ColorComponent : MonoBehaviour
{
    public Color[] colors;
    public string colorProperty;
    
    private static System.Random s_colorRandom = new System.Random();
    /// <summary>
    /// Maps each original shared material to its tinted copy during one Start call. It is emptied
    /// at the end of Start, so copies are reused only among renderers of the same object.
    /// </summary>
    private static Dictionary<Material, Material> s_materialMap = new Dictionary<Material, Material>();
    private bool m_initialized;
 
    private Color GetColor()
    {
        if (s_colorRandom == null)
        {
            s_colorRandom = new System.Random();
        }
        // Next's upper bound is exclusive, so any index from 0 to colors.Length - 1 can be picked.
        return colors[s_colorRandom.Next(0, colors.Length)];
    }
 
    void Start()
    {
        Color color = GetColor();
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        for (int i = 0, n = renderers.Length; i < n; i++)
        {
            Material sharedMaterial = renderers[i].sharedMaterial;
            // A renderer without a material has nothing to copy and keeps none.
            if (sharedMaterial == null)
            {
                continue;
            }
            Material material;
            // Renderers that share one material also share one copy.
            if (!s_materialMap.TryGetValue(sharedMaterial, out material))
            {
                material = UnityEngine.Object.Instantiate(sharedMaterial);
                material.SetColor(colorProperty, color);
                s_materialMap.Add(sharedMaterial, material);
            }
            renderers[i].sharedMaterial = material;
        }
        s_materialMap.Clear();
        // OnDestroy checks this flag before destroying the renderers' materials.
        m_initialized = true;
    }
 
    private void OnDestroy()
    {
        if (m_initialized)
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            for (int i = 0, n = renderers.Length; i < n; i++)
            {
                Material material = renderers[i].sharedMaterial;
                if (material != null)
                {
                    UnityEngine.Object.DestroyImmediate(material);
                }
            }
        }
    }
}
