/*
 * Fit and alignment options for kits, where None and Right are the zero defaults for new data.
 */
using Unity.Mathematics;
using UnityEngine;

namespace PeldaTo.Splines
{
    public enum SplineFitMode
    {
        None,
        Spacing,
        Scale,
        Stretch
    }

    public enum SplineAlignMode
    {
        Right,
        Left,
        Front,
        Back
    }
}
