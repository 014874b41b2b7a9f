// Stand-in for the Unity engine: ParticleSystem (holds its values; the module structs are views onto the system, as in Unity) and ParticleSystemRenderer. No particles are simulated.
using System;

namespace UnityEngine
{
	public enum ParticleSystemShapeType
	{
		Cone = 4,
		Box = 5
	}

	public sealed class ParticleSystem : Component
	{
		MinMaxCurve _rate = 10f;
		Vector3 _box = Vector3.one;
		ParticleSystemShapeType _shapeType = ParticleSystemShapeType.Cone;

		public EmissionModule emission => new EmissionModule(this);
		public ShapeModule shape => new ShapeModule(this);

		internal override void CopyFrom(Component source, Func<object, object> remap)
		{
			var p = (ParticleSystem)source;
			_rate = p._rate;
			_box = p._box;
			_shapeType = p._shapeType;
		}

		public struct MinMaxCurve
		{
			public float constantMin;
			public float constantMax;

			public MinMaxCurve(float constant)
			{
				constantMin = 0f;
				constantMax = constant;
			}

			public float constant
			{
				get => constantMax;
				set => constantMax = value;
			}

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_ParticleSystem;

			internal EmissionModule(ParticleSystem particleSystem)
			{
				m_ParticleSystem = particleSystem;
			}

			public MinMaxCurve rate
			{
				get => m_ParticleSystem._rate;
				set => m_ParticleSystem._rate = value;
			}
		}

		public struct ShapeModule
		{
			readonly ParticleSystem m_ParticleSystem;

			internal ShapeModule(ParticleSystem particleSystem)
			{
				m_ParticleSystem = particleSystem;
			}

			public Vector3 box
			{
				get => m_ParticleSystem._box;
				set => m_ParticleSystem._box = value;
			}

			public ParticleSystemShapeType shapeType
			{
				get => m_ParticleSystem._shapeType;
				set => m_ParticleSystem._shapeType = value;
			}
		}
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
	}
}
