/*
 * Decal kinds, with Undefined as the zero default value.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

public enum DecalType
{
    Undefined,
    Single,
    Tile
}
