/*
 * Unity component that owns a ShapeMeshBuilder and exposes its path commands and style settings,
 * so a shape described with calls such as MoveTo, LineTo, Arc or Rectangle is drawn by a
 * MeshRenderer. Commands and most property setters just forward to the builder. The builder's
 * Update, run from LateUpdate every frame or on demand through UpdateShape, refreshes the mesh the
 * MeshFilter shows. Colour and mask are kept on the material rather than on the builder.
 */
using UnityEngine;
using System;
using LibTessDotNet;

namespace LyricSpeaker.Graphics
{
  public class ShapeMesh : MonoBehaviour
  {
    protected ShapeMeshBuilder Builder;
    protected Material Material;

    public ShapeMesh()
    {
    }

    /// <summary>
    /// Creates a new GameObject with this component, a renderer and a filter. AddComponent runs
    /// Awake at once on the new active object, which is why Builder already exists when its Mesh is
    /// handed to the filter below. From then on the filter and the builder share one mesh instance.
    /// </summary>
    public static ShapeMesh Create(Material material)
    {
      var gameObject = new GameObject("ShapeMesh");
      var shapeMesh = gameObject.AddComponent<ShapeMesh>();
      var renderer = gameObject.AddComponent<MeshRenderer>();
      renderer.sharedMaterial = material;
      shapeMesh.Material = material;

      var filter = gameObject.AddComponent<MeshFilter>();
      filter.sharedMesh = shapeMesh.Builder.Mesh;

      return shapeMesh;
    }

    public Material SharedMaterial { get { return Material; } }

    /// <summary>
    /// Writes to the material itself, so every renderer using the same material changes colour too.
    /// </summary>
    public Color Color
    {
      get
      {
        return Material.color;
      }
      set
      {
        Material.color = value;
      }
    }
    public int Mask
    {
      get
      {
        return Material.GetMask();
      }
      set
      {
        Material.SetMask(value);
      }
    }

    public bool Filled
    {
      get
      {
        return Builder.Filled;
      }
      set
      {
        Builder.Filled = value;
      }
    }

    public float LineWidth
    {
      get
      {
        return Builder.LineWidth;
      }
      set
      {
        Builder.LineWidth = value;
      }
    }

    public WindingRule Winding
    {
      get
      {
        return Builder.WindingMode;
      }
      set
      {
        Builder.WindingMode = value;
      }
    }

    public int CircleResolution
    {
      get
      {
        return Builder.CircleResolution;
      }
      set
      {
        Builder.CircleResolution = value;
      }
    }

    public int CurveResolution
    {
      get
      {
        return Builder.CurveResolution;
      }
      set
      {
        Builder.CurveResolution = value;
      }
    }

    public ShapeMeshBuilder.LineJoins LineJoin
    {
      get
      {
        return Builder.LineJoin;
      }
      set
      {
        Builder.LineJoin = value;
      }
    }

    public ShapeMeshBuilder.LineCaps LineCap
    {
      get
      {
        return Builder.LineCap;
      }
      set
      {
        Builder.LineCap = value;
      }
    }

    public float[] LineDash
    {
      get
      {
        return Builder.LineDash;
      }
      set
      {
        Builder.LineDash = value;
      }
    }

    /// <summary>
    /// Builder is created here rather than in the constructor, so any member that forwards to it
    /// needs Awake to have run first.
    /// </summary>
    void Awake()
    {
      Builder = new ShapeMeshBuilder(null);
    }

    public void NewSubPath()
    {
      Builder.NewSubPath();
    }

    public void Clear()
    {
      Builder.Clear();
    }

    public void LineTo(float x, float y)
    {
      Builder.LineTo(x, y);
    }

    public void MoveTo(float x, float y)
    {
      Builder.MoveTo(x, y);
    }

    public void CurveTo(float x, float y)
    {
      Builder.CurveTo(x, y);
    }

    public void BezierTo(float cx1, float cy1, float cx2, float cy2, float x, float y)
    {
      Builder.BezierTo(cx1, cy1, cx2, cy2, x, y);
    }

    public void QuadBezierTo(float cx1, float cy1, float cx2, float cy2, float x, float y)
    {
      Builder.QuadBezierTo(cx1, cy1, cx2, cy2, x, y);
    }

    public void Arc(float x, float y, float radiusX, float radiusY, float angleBegin, float angleEnd, bool clockwise)
    {
      Builder.Arc(x, y, radiusX, radiusY, angleBegin, angleEnd, clockwise);
    }

    public void Triangle(float x1, float y1, float x2, float y2, float x3, float y3)
    {
      Builder.Triangle(x1, y1, x2, y2, x3, y3);
    }

    public void Circle(float x, float y, float r)
    {
      Builder.Circle(x, y, r);
    }

    public void Ellipse(float x, float y, float width, float height)
    {
      Builder.Ellipse(x, y, width, height);
    }

    public void Rectangle(float x, float y, float w, float h)
    {
      Builder.Rectangle(x, y, w, h);
    }

    public void Close()
    {
      Builder.Close();
    }

    public void UpdateShape()
    {
      Builder.Update();
    }

    /// <summary>
    /// Runs after all Update calls in a frame, so commands issued during Update are built into the
    /// mesh in that same frame.
    /// </summary>
    void LateUpdate()
    {
      Builder.Update();
    }

    /// <summary>
    /// Destroys both the builder's mesh and the material given to Create, so that material must not
    /// be used elsewhere once this component is gone.
    /// </summary>
    void OnDestroy()
    {
      UnityEngine.Object.Destroy(Builder.Mesh);
      Builder = null;
      UnityEngine.Object.Destroy(this.SharedMaterial);
    }
  }
}
