/*
 * Base component for every figure: it owns one material and one ShapeMeshBuilder whose mesh a
 * MeshFilter shows. Each Draw method clears the builder, sets the join and fill, adds one figure
 * centred at the origin and calls Update, so a shape holds one figure at a time and returns itself
 * for chaining. The Create factories make a child GameObject, add the component, then the
 * renderer, builder and filter. color reads and writes the material's _Color.
 */
using UnityEngine;
using LyricSpeaker.Graphics;
using Vector2 = UnityEngine.Vector2;

namespace LyricSpeaker.Motions.Sad
{
	internal class Shape : MonoBehaviour
	{
		private const ShapeMeshBuilder.LineJoins LINE_JOIN = ShapeMeshBuilder.LineJoins.Miter;

		public Material material;
		public ShapeMeshBuilder builder;

		public bool needsRedraw;


		/// <summary>
		/// Looked up once and shared by Create and the color property.
		/// </summary>
		protected static readonly int _COLOR_ID = Shader.PropertyToID("_Color");


		/// <summary>
		/// Destroys the material and mesh and nulls builder, so a disabled shape cannot draw again.
		/// </summary>
		protected virtual void OnDisable()
		{
			LeanTween.cancel(gameObject);
			if (material != null)
			{
				Destroy(material);
				material = null;
			}
			if (builder.Mesh != null)
			{
				Destroy(builder.Mesh);
			}
			builder = null;
		}

		public static GameObject Create(Transform parent)
		{
			var obj = new GameObject();
			// false keeps the local zero position instead of the world one; the child also takes
			// the parent's layer.
			obj.transform.SetParent(parent, false);
			obj.layer = parent.gameObject.layer;
			return obj;
		}

		public static T Create<T>(Transform parent, Color color = default(Color), Shader shader = null) where T : Shape
		{
			// A new material is made on every call, so shapes made this way never share a color.
			if (shader == null)
			{
				shader = Shader.Find("Lyric Speaker/Color");
			}

			var mat = new Material(shader);
			mat.SetColor(_COLOR_ID, color);

			return Create<T>(parent, mat);
		}

		public static T Create<T>(Transform parent, Material material) where T : Shape
		{
			var obj = Create(parent);
			obj.name = typeof(T).ToString();

			// For an active parent, AddComponent runs T's Awake before material and builder are
			// set below, so subclasses touch them only from Start.
			var shape = obj.AddComponent<T>();
			shape.material = material;

			var renderer = obj.AddComponent<MeshRenderer>();
			renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			renderer.receiveShadows = false;
			renderer.sharedMaterial = shape.material;
			renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
			renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

			shape.builder = new ShapeMeshBuilder();
			var filter = obj.AddComponent<MeshFilter>();
			// The filter is bound to builder.Mesh only here.
			filter.sharedMesh = shape.builder.Mesh;

			return shape;
		}

		public Color color
		{
			// Needs material, which is null after OnDisable.
			get { return material.GetColor(_COLOR_ID); }
			set { material.SetColor(_COLOR_ID, value); }
		}

		/// <summary>
		/// lineWidth applies only to outlines; a filled circle ignores it.
		/// </summary>
		public Shape DrawCircle(float radius, float lineWidth = 2.0f, bool filled = false)
		{
			builder.Clear();
			builder.LineJoin = LINE_JOIN;
			builder.CircleResolution = 48;
			builder.Filled = filled;

			if (!filled)
			{
				builder.LineWidth = lineWidth;
			}
			builder.Circle(0, 0, radius);
			builder.Update();

			return this;
		}

		public Shape DrawArc(float radius, float angleBegin, float angleEnd, bool clockwise = true, float lineWidth = 2.0f)
		{
			builder.Clear();
			builder.LineJoin = LINE_JOIN;
			builder.CurveResolution = 8;
			builder.Filled = false;
			builder.LineWidth = lineWidth;
			builder.Arc(0, 0, radius, radius, angleBegin, angleEnd, clockwise);
			builder.Update();

			return this;
		}

		public Shape DrawLine(Vector2 start, Vector2 goal, float lineWidth = 2.0f)
		{
			builder.Clear();
			builder.LineJoin = LINE_JOIN;
			builder.Filled = false;
			builder.LineWidth = lineWidth;
			builder.MoveTo(start);
			builder.LineTo(goal);
			builder.Update();

			return this;
		}

		public Shape DrawRect(float width, float height, float lineWidth = 2.0f, bool filled = false)
		{
			builder.Clear();
			builder.LineJoin = LINE_JOIN;
			builder.Filled = filled;

			if (!filled)
			{
				builder.LineWidth = lineWidth;
			}
			builder.Rectangle(-width / 2.0f, -height / 2.0f, width, height);
			builder.Update();

			return this;
		}

		/// <summary>
		/// radius is half the side: 40 gives an 80 by 80 square from (-40, -40).
		/// </summary>
		public Shape DrawSquare(float radius, float lineWidth = 2.0f, bool filled = false)
		{
			builder.Clear();
			builder.LineJoin = LINE_JOIN;
			builder.Filled = filled;

			if (!filled)
			{
				builder.LineWidth = lineWidth;
			}
			builder.Rectangle(-radius, -radius, radius * 2, radius * 2);
			builder.Update();

			return this;
		}

		/// <summary>
		/// Lerps four anchors and eight Bezier controls between two sets by rate, clamped to 0..1.
		/// At rate 0 the anchors lie on the circle of the given radius at the diagonals and the
		/// controls bow outward, giving a rounded outline. At rate 1 the controls lie on the
		/// straight line between anchors, giving a square of half-side 0.85 * radius. Radius 100
		/// gives height about 70.7, addMinus about 39.0 and scale 85.
		/// </summary>
		public Shape DrawMorphCircle2Square(float radius, float rate, float lineWidth = 2.0f, bool filled = false)
		{
			builder.Clear();
			builder.LineJoin = LINE_JOIN;
			builder.CurveResolution = 15;
			builder.Filled = filled;

			if (!filled)
			{
				builder.LineWidth = lineWidth;
			}
			float height = Mathf.Sin(Mathf.PI * 0.25f) * radius;
			float addMinus = 0.276f * height * 2;
			float scale = radius * 0.85f;

			var squarePos = new Vector2[] {
				new Vector2(-height, height),
				new Vector2(height, height),
				new Vector2(height, -height),
				new Vector2(-height, -height),
			};
			var circlePos = new Vector2[] {
				new Vector2(-scale, scale),
				new Vector2(scale, scale),
				new Vector2(scale, -scale),
				new Vector2(-scale, -scale),
			};

			var squareSelect = new Vector2[] {
				squarePos[0] + new Vector2(-addMinus, -addMinus),
				squarePos[0] + new Vector2(addMinus, addMinus),
				squarePos[1] + new Vector2(-addMinus, addMinus),
				squarePos[1] + new Vector2(addMinus, -addMinus),
				squarePos[2] + new Vector2(addMinus,  addMinus),
				squarePos[2] + new Vector2(-addMinus, -addMinus),
				squarePos[3] + new Vector2( addMinus, -addMinus),
				squarePos[3] + new Vector2(-addMinus, addMinus),
			};
			var circleSelect = new Vector2[] {
				circlePos[0] + new Vector2(0, -addMinus),
				circlePos[0] + new Vector2(addMinus, 0),
				circlePos[1] + new Vector2(-addMinus, 0),
				circlePos[1] + new Vector2(0, -addMinus),
				circlePos[2] + new Vector2(0, addMinus),
				circlePos[2] + new Vector2(-addMinus, 0),
				circlePos[3] + new Vector2(addMinus, 0),
				circlePos[3] + new Vector2(0, addMinus),
			};

			var center = new Vector2[4];
			for (int i = 0; i < 4; i++)
			{
				center[i] = Vector2.Lerp(squarePos[i], circlePos[i], rate);
			}

			var maked = new Vector2[8];
			for (int i = 0; i < 8; i++)
			{
				maked[i] = Vector2.Lerp(squareSelect[i], circleSelect[i], rate);
			}

			// The path runs through the anchors in order: upper-left, upper-right, lower-right,
			// lower-left, then back to the start.
			builder.MoveTo(center[0]);
			builder.BezierToFast(maked[1].x, maked[1].y, maked[2].x, maked[2].y, center[1].x, center[1].y);
			builder.BezierToFast(maked[3].x, maked[3].y, maked[4].x, maked[4].y, center[2].x, center[2].y);
			builder.BezierToFast(maked[5].x, maked[5].y, maked[6].x, maked[6].y, center[3].x, center[3].y);
			builder.BezierToFast(maked[7].x, maked[7].y, maked[0].x, maked[0].y, center[0].x, center[0].y);
			builder.Close();
			builder.Update();

			return this;
		}

	} // class Shape

} // namespace LyricSpeaker.Motions.Sad
