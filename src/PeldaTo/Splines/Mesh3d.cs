/*
 * Holds a source mesh plus a translation, rotation and scale, and derives transformed vertices,
 * triangles and the mesh's X extent from them. Translate, Rotate and Scale each return a new
 * SourceMesh that shares the same Mesh and copies the other transform fields, so calls chain and
 * leave the receiver unchanged. BuildData builds the derived data lazily on the first read of
 * vertices, triangles, minX or length. A null vertex list marks the data as unbuilt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaTo.Splines
{
	[Serializable]
	public class MeshVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Vector2 uv;

		public MeshVertex(Vector3 position, Vector3 normal, Vector2 uv)
		{
			this.position = position;
			this.normal = normal;
			this.uv = uv;
		}
	}

	public class SourceMesh
	{
		private Vector3 m_translation;
		private Quaternion m_rotation;
		private Vector3 m_scale = Vector3.one;
		private readonly Mesh m_mesh;
		private List<MeshVertex> m_vertices;
		private int[] m_triangles;
		private float m_minX;
		private float m_length;

		internal Mesh mesh
		{
			get
			{
				return m_mesh;
			}
		}
		internal List<MeshVertex> vertices
		{
			get
			{
				if (m_vertices == null)
				{
					BuildData();
				}
				return m_vertices;
			}
		}
		internal int[] triangles
		{
			get
			{
				if (m_vertices == null)
				{
					BuildData();
				}
				return m_triangles;
			}
		}
		internal float minX
		{
			get
			{
				if (m_vertices == null)
				{
					BuildData();
				}
				return m_minX;
			}
		}

		internal float length
		{
			get
			{
				if (m_vertices == null)
				{
					BuildData();
				}
				return m_length;
			}
		}

		private SourceMesh(Mesh mesh)
		{
			m_mesh = mesh;
		}

		private SourceMesh(SourceMesh other)
		{
			m_mesh = other.m_mesh;
			m_translation = other.m_translation;
			m_rotation = other.m_rotation;
			m_scale = other.m_scale;
		}

		public static SourceMesh Build(Mesh mesh)
		{
			return new SourceMesh(mesh);
		}

		public SourceMesh Translate(Vector3 translation)
		{
			// The initializer runs after the copy constructor, so only this transform changes. A
			// second Translate replaces the first instead of adding to it.
			return new SourceMesh(this) { m_translation = translation };
		}

		public SourceMesh Translate(float x, float y, float z)
		{
			return Translate(new Vector3(x, y, z));
		}

		public SourceMesh Rotate(Quaternion rotation)
		{
			return new SourceMesh(this) { m_rotation = rotation };
		}

		public SourceMesh Scale(Vector3 scale)
		{
			return new SourceMesh(this) { m_scale = scale };
		}

		public SourceMesh Scale(float x, float y, float z)
		{
			return Scale(new Vector3(x, y, z));
		}

		private void BuildData()
		{
			// An odd number of negative scale axes mirrors the mesh: (-1, 1, 1) reverses the
			// triangles while (-1, -1, 1) does not.
			var inverted = m_scale.x < 0;
			if (m_scale.y < 0) inverted = !inverted;
			if (m_scale.z < 0) inverted = !inverted;

			m_triangles = inverted ? MeshUtility.GetReversedTriangles(m_mesh) : m_mesh.triangles;
			m_vertices = new List<MeshVertex>(m_mesh.vertexCount);
			for (var i = 0; i < m_mesh.vertices.Length; i++)
			{
				var vertex = new MeshVertex(m_mesh.vertices[i], m_mesh.normals[i], Vector2.zero);
				// The transforms apply in the order rotation, scale, translation. Normals are
				// scaled like positions and are not renormalized, and uv is left at zero.
				if (m_rotation != Quaternion.identity)
				{
					vertex.position = m_rotation * vertex.position;
					vertex.normal = m_rotation * vertex.normal;
				}
				if (m_scale != Vector3.one)
				{
					vertex.position = Vector3.Scale(vertex.position, m_scale);
					vertex.normal = Vector3.Scale(vertex.normal, m_scale);
				}
				if (m_translation != Vector3.zero)
				{
					vertex.position += m_translation;
				}
				m_vertices.Add(vertex);
			}

			// compute minX value

			m_minX = float.MaxValue;
			var maxX = float.MinValue;

			foreach (var v in m_vertices)
			{
				var p = v.position;
				maxX = Math.Max(maxX, p.x);
				m_minX = Math.Min(m_minX, p.x);
			}

			// length is the mesh's extent along X after the transforms, measured from minX.
			m_length = Math.Abs(maxX - m_minX);
		}
	}
}
