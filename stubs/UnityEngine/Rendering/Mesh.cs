// Stand-in for the Unity engine: Mesh (vertex and index data with real bounds; nothing is drawn, so no normals are kept).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum MeshTopology
	{
		Triangles = 0,
		Lines = 3,
		LineStrip = 4
	}

	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		Vector2[] _uv = new Vector2[0];
		Color[] _colors = new Color[0];
		List<int[]> _indices = new List<int[]> { new int[0] };
		List<MeshTopology> _topologies = new List<MeshTopology> { MeshTopology.Triangles };

		public Bounds bounds { get; set; }

		public Vector3[] vertices
		{
			get => (Vector3[])_vertices.Clone();
			set => _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
		}

		public int vertexCount => _vertices.Length;

		public Vector2[] uv
		{
			get => (Vector2[])_uv.Clone();
			set => _uv = value == null ? new Vector2[0] : (Vector2[])value.Clone();
		}

		public Color[] colors
		{
			get => (Color[])_colors.Clone();
			set => _colors = value == null ? new Color[0] : (Color[])value.Clone();
		}

		public void SetVertices(List<Vector3> inVertices) => _vertices = inVertices.ToArray();
		public void SetColors(List<Color> inColors) => _colors = inColors.ToArray();

		/// <summary>The triangle indices of all triangle submeshes; setting makes one triangle submesh and recalculates the bounds.</summary>
		public int[] triangles
		{
			get
			{
				var all = new List<int>();
				for (int i = 0; i < _indices.Count; i++)
					if (_topologies[i] == MeshTopology.Triangles)
						all.AddRange(_indices[i]);
				return all.ToArray();
			}
			set
			{
				subMeshCount = 1;
				SetIndices(value ?? new int[0], MeshTopology.Triangles, 0);
			}
		}

		public int subMeshCount
		{
			get => _indices.Count;
			set
			{
				while (_indices.Count > value && _indices.Count > 1)
				{
					_indices.RemoveAt(_indices.Count - 1);
					_topologies.RemoveAt(_topologies.Count - 1);
				}
				while (_indices.Count < value)
				{
					_indices.Add(new int[0]);
					_topologies.Add(MeshTopology.Triangles);
				}
			}
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			// Unity rejects a submesh index at or past subMeshCount, and indices that point past
			// the vertices; this stub grows subMeshCount to fit and checks no index.
			if (submesh >= subMeshCount)
				subMeshCount = submesh + 1;
			_indices[submesh] = (int[])indices.Clone();
			_topologies[submesh] = topology;
			RecalculateBounds();
		}

		public int[] GetIndices(int submesh) => (int[])_indices[submesh].Clone();

		public void Clear()
		{
			_vertices = new Vector3[0];
			_uv = new Vector2[0];
			_colors = new Color[0];
			_indices = new List<int[]> { new int[0] };
			_topologies = new List<MeshTopology> { MeshTopology.Triangles };
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Vector3 min = _vertices[0], max = _vertices[0];
			foreach (var v in _vertices)
			{
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			var b = new Bounds();
			b.SetMinMax(min, max);
			bounds = b;
		}

		public void RecalculateNormals()
		{
		}

		public void MarkDynamic()
		{
		}

		public void Optimize()
		{
		}

		internal override Object CloneObject()
		{
			var m = (Mesh)base.CloneObject();
			m._indices = new List<int[]>(_indices);
			m._topologies = new List<MeshTopology>(_topologies);
			return m;
		}
	}
}
