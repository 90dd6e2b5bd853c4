/*
 * Returns a copy of a mesh's triangle indices with each triangle's first two indices swapped, so
 * (0, 1, 2) becomes (1, 0, 2) and the winding is reversed.
 */
using System.Linq;
using UnityEngine;

namespace PeldaTo.Splines
{
	public class MeshUtility
	{
		public static int[] GetReversedTriangles(Mesh mesh)
		{
			var triangles = mesh.triangles.ToArray();

			var triCount = triangles.Length / 3;
			for (var triangleIndex = 0; triangleIndex < triCount; triangleIndex++)
			{
				var v0 = triangles[triangleIndex * 3];
				triangles[triangleIndex * 3] = triangles[triangleIndex * 3 + 1];
				triangles[triangleIndex * 3 + 1] = v0;
			}

			return triangles;
		}
	}
}
