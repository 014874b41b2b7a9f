// Stand-in for the Unity engine: Renderer, MeshRenderer, MeshFilter, LineRenderer, CanvasRenderer and Gizmos (they hold what they are given; nothing is drawn).
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] _materials = new Material[0];
		// The copies this renderer made (Unity's instanced materials), slot by slot.
		Material[] _owned = new Material[0];

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

		public Material sharedMaterial
		{
			get => _materials.Length > 0 ? _materials[0] : null;
			set
			{
				if (_materials.Length == 0)
					sharedMaterials = new Material[1];
				_materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get => (Material[])_materials.Clone();
			set
			{
				_materials = value == null ? new Material[0] : (Material[])value.Clone();
				_owned = new Material[_materials.Length];
			}
		}

		/// <summary>The first access copies the shared material into one owned by this renderer.</summary>
		public Material material
		{
			get => _materials.Length > 0 ? Own(0) : null;
			set
			{
				sharedMaterial = value;
				_owned[0] = value;
			}
		}

		Material Own(int i)
		{
			var shared = _materials[i];
			if (shared != null && !ReferenceEquals(shared, _owned[i]))
				_materials[i] = _owned[i] = new Material(shared) { name = shared.name + " (Instance)" };
			return _materials[i];
		}

		internal override void CopyFrom(Component source, Func<object, object> remap)
		{
			var r = (Renderer)source;
			sharedMaterials = r._materials;
			enabled = r.enabled;
			shadowCastingMode = r.shadowCastingMode;
			receiveShadows = r.receiveShadows;
			lightProbeUsage = r.lightProbeUsage;
			reflectionProbeUsage = r.reflectionProbeUsage;
		}
	}

	public sealed class MeshRenderer : Renderer
	{
	}

	public sealed class MeshFilter : Component
	{
		Mesh _instance;

		public Mesh sharedMesh { get; set; }

		/// <summary>The first access copies the shared mesh into one owned by this filter (an empty mesh when there is none).</summary>
		public Mesh mesh
		{
			get
			{
				var shared = sharedMesh;
				if (shared == null)
					sharedMesh = _instance = new Mesh();
				else if (!ReferenceEquals(shared, _instance))
				{
					_instance = (Mesh)Object.Instantiate(shared);
					_instance.name = shared.name + " Instance";
					sharedMesh = _instance;
				}
				return _instance;
			}
			set
			{
				sharedMesh = value;
				_instance = value;
			}
		}

		internal override void CopyFrom(Component source, Func<object, object> remap)
		{
			sharedMesh = ((MeshFilter)source).sharedMesh;
		}
	}

	public sealed class LineRenderer : Renderer
	{
		Vector3[] _positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

		internal Color m_StartColor = Color.white, m_EndColor = Color.white;
		internal float m_StartWidth = 1f, m_EndWidth = 1f;

		public void SetColors(Color start, Color end)
		{
			m_StartColor = start;
			m_EndColor = end;
		}

		public void SetWidth(float start, float end)
		{
			m_StartWidth = start;
			m_EndWidth = end;
		}

		public void SetPosition(int index, Vector3 position) => _positions[index] = position;
	}

	public sealed class CanvasRenderer : Component
	{
		Material[] _materials = new Material[0];
		Mesh _mesh;

		public int materialCount
		{
			get => _materials.Length;
			set => Array.Resize(ref _materials, value);
		}

		public void SetMaterial(Material material, Texture texture)
		{
			// The texture argument is ignored here, whereas Unity's CanvasRenderer uses it as the
			// texture the material draws with.
			if (_materials.Length == 0)
				materialCount = 1;
			_materials[0] = material;
		}

		public void SetMesh(Mesh mesh) => _mesh = mesh;
		public void Clear() => _mesh = null;
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}
}
