/*
 * Animates a mesh as a wobbling solid with an optional animated wireframe. Awake welds the mesh's
 * split vertices into a unique set and builds a half-edge list with opposite links and per-vertex
 * edge lists. Each frame, Update pushes the unique vertices outward by Perlin noise scaled by a
 * looping strength, copies them back to every split vertex, and rebuilds the line mesh from each
 * edge's trim values. SetStyle queues a target style that UpdateStyle runs as one transition at a
 * time, and OnComplete fires once the queued style is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Motions.Waiting
{
  /// <summary>
  /// Deformed icosahedron that has fast-changing surfaces and slow-changing pose.
  /// </summary>
  public class FlabbyIcosa : MonoBehaviour
  {
    #region Private members

    /// <summary>
    /// Random noise seeds. Update pairs entry i with i + 12 for unique vertex i and uses the first
    /// six for rotation, so the 24 entries cover at most 12 unique vertices.
    /// </summary>
    private readonly List<float> _offsets = new List<float>();
    private Mesh _fillMesh;
    /// <summary>
    /// _uniqueVertices holds the welded rest positions and _deformed their per-frame displaced
    /// copies, both indexed by unique vertex.
    /// </summary>
    private List<Vector3> _uniqueVertices, _deformed;
    /// <summary>
    /// Maps each mesh vertex to its unique vertex, so split copies of one corner move together.
    /// </summary>
    private List<int> _indices;
    /// <summary>
    /// Working copy of the mesh vertices, rewritten every frame and assigned back to the mesh.
    /// </summary>
    private Vector3[] _vertices;
    private Material _fillMaterial, _strokeMaterial;
    private GameObject _stroke;
    private Mesh _strokeMesh;
    private List<HalfEdge> _edges;
    /// <summary>
    /// For each unique vertex, the indices into _edges of the half-edges that start there.
    /// </summary>
    private List<int>[] _connections;
    private int _whiteId, _colorId;
    private float _noiseStrength;
    /// <summary>
    /// Count of edges still in their draw-in phase, used to throttle branching in StartNextEdge.
    /// </summary>
    private int _movingEdgeCount;
    /// <summary>
    /// Set while a transition runs; UpdateStyle refuses to start another until OnTransitionComplete
    /// clears it.
    /// </summary>
    private bool _inTransition;

    private DrawingStyle _currentStyle, _nextStyle;
    private float _nextDelay, _nextDuration;

    private static readonly log4net.ILog log =
        log4net.LogManager.GetLogger(typeof(FlabbyIcosa));

    #endregion

    #region Public members

    /// <summary>
    /// The transition to the next style has been finished.
    /// </summary>
    public event Action<DrawingStyle> OnComplete = _ => {};

    #endregion

    #region Specialized properties

    /// <summary>
    /// Drives the fill shader's _White value: initialised to 1, tweened toward 0 when entering Fill
    /// and back to 1 when leaving it.
    /// </summary>
    private float FillAlpha {
      get { return _fillMaterial.GetFloat(_whiteId); }
      set { _fillMaterial.SetFloat(_whiteId, value); }
    }

    /// <summary>
    /// Only the alpha is kept; setting it always forces the stroke color to black.
    /// </summary>
    private float StrokeAlpha {
      get { return _strokeMaterial.GetColor(_colorId).a; }
      set { _strokeMaterial.SetColor(_colorId, new Color(0, 0, 0, value)); }
    }

    #endregion

    #region Initialization

    private void Awake()
    {
      for (var i = 0; i < 12 * 2; ++i) _offsets.Add(Random.value * 1000f);

      InitFill();
      InitStroke();
    }

    private void InitFill()
    {
      _fillMesh = GetComponent<MeshFilter>().mesh;
      _fillMesh.MarkDynamic();

      _uniqueVertices = new List<Vector3>();
      _indices = new List<int>();

      // Welds vertices lying within 0.001 of an earlier one. For example, three copies of one
      // corner split for flat shading all map to the same unique index, while a new position gets
      // the next index.
      for (var i = 0; i < _fillMesh.vertices.Length; ++i)
      {
        var v = _fillMesh.vertices[i];
        var found = _uniqueVertices.FindIndex(w => Vector3.Distance(v, w) < 0.001f);

        if (found < 0)
        {
          _indices.Add(_uniqueVertices.Count);
          _uniqueVertices.Add(v);
        }
        else
        {
          _indices.Add(found);
        }
      }

      var triangles = _fillMesh.triangles;
      var uv = new Vector2[triangles.Length];

      // Gives each triangle one random UV so its face samples a single spot; a vertex shared by
      // several triangles keeps the last triangle's value.
      for (var i = 0; i < triangles.Length; i += 3)
      {
        var uvi = new Vector2(Random.value, Random.value);
        uv[triangles[i]] = uvi;
        uv[triangles[i + 1]] = uvi;
        uv[triangles[i + 2]] = uvi;
      }

      _fillMesh.uv = uv;

      _deformed = new List<Vector3>(_uniqueVertices);

      // Mesh.vertices returns a copy, so this array can be edited and reassigned every frame.
      _vertices = _fillMesh.vertices;
      _noiseStrength = 0;

      transform.localRotation = Quaternion.Euler(
        Random.Range(-90f, 90f),
        Random.Range(-90f, 90f),
        Random.Range(-90f, 90f)
      );

      // This is the shared material, so fill changes reach every renderer that uses it.
      _fillMaterial = GetComponent<MeshRenderer>().sharedMaterial;
      _whiteId = Shader.PropertyToID("_White");
      FillAlpha = 1;
    }

    private void InitStroke()
    {
      _edges = new List<HalfEdge>();

      // Edge dup-check dictionary.
      var dupcheck = new Dictionary<int, HalfEdge>();

      // Parse the index list to detect all fully surroundig edges.
      var triangles = _fillMesh.GetIndices(0);

      // Each triangle side becomes a half-edge between mesh vertex indices in winding order. The
      // duplicate check uses unique indices, so the two sides of a shared edge pair up even when
      // their corners are split copies.
      for (var i = 0; i < triangles.Length; i += 3)
      {
        for (var j = 0; j < 3; j++)
        {
          var a = triangles[i + j];
          var b = triangles[i + ((j + 1) % 3)];
          AddEdge(ref dupcheck, _indices[a], _indices[b], new HalfEdge(a, b));
        }
      }

      // Local vertices vs connected edges relation table.
      _connections = Enumerable.Range(1, _uniqueVertices.Count)
        .Select(i => new List<int>()).ToArray();

      // Edges connected to a vertex.
      for (var i = 0; i < _edges.Count; i++)
      {
        var edge = _edges[i];
        // Edges are filed under their start's unique vertex, so a lookup through any split copy of
        // a corner finds every edge leaving that corner.
        _connections[_indices[edge.StartVertexIndex]].Add(i);
      }

      // Mesh segment edges.
      var meshVertices = new Vector3[_edges.Count * 2];
      // Each edge owns vertices 2i and 2i + 1, and line topology draws each consecutive index pair
      // as one segment.
      var meshIndices = meshVertices.Select((v, i) => i).ToArray();

      _strokeMesh = new Mesh();
      _strokeMesh.MarkDynamic();
      _strokeMesh.vertices = meshVertices;
      _strokeMesh.SetIndices(meshIndices, MeshTopology.Lines, 0);

      _stroke = new GameObject("Wireframe");
      _stroke.AddComponent<MeshFilter>().sharedMesh = _strokeMesh;

      _strokeMaterial = new Material(Shader.Find("Lyric Speaker/Color"));
      // With depth writes off, depth test Always and the transparent queue 3000, the wireframe
      // draws over the fill regardless of depth.
      _strokeMaterial.SetInt("_ZWrite", 0);
      _strokeMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
      _strokeMaterial.renderQueue = 3000;
      _colorId = Shader.PropertyToID("_Color");
      _strokeMaterial.SetColor(_colorId, Color.black);

      var meshRenderer = _stroke.AddComponent<MeshRenderer>();
      meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
      meshRenderer.receiveShadows = false;
      meshRenderer.sharedMaterial = _strokeMaterial;
      meshRenderer.lightProbeUsage = LightProbeUsage.Off;
      meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
    }

    private void AddEdge(
      ref Dictionary<int, HalfEdge> dupcheck,
      int i0, int i1, HalfEdge edge
    ){
      _edges.Add(edge);

      // Orders the pair so the larger index sits in the high 16 bits, giving both directions one
      // key. For example, unique vertices 3 and 7 yield 7 << 16 | 3 = 458755; indices must stay
      // below 65536.
      if (i1 > i0)
      {
        var tmp = i0; i0 = i1; i1 = tmp;
      }

      var key = i0 << 16 | i1;

      if (!dupcheck.ContainsKey(key))
      {
        dupcheck.Add(key, edge);
      }
      else
      {
        // The second half-edge with a key links both ways to the first; a half-edge that never
        // meets a partner keeps Opposite null.
        edge.Opposite = dupcheck[key];
        dupcheck[key].Opposite = edge;
      }
    }

    #endregion

    #region MonoBehaviour functions

    private void Start()
    {
      // This runs in Start because Awake runs inside Instantiate, before the caller parents this
      // object. The stroke then copies the parent's layer, which needs a parent to exist by now.
      _stroke.transform.SetParent(transform, false);
      _stroke.layer = transform.parent.gameObject.layer;

      AnimateNoiseStrength();
    }

    private void Update()
    {
      // The translation of the vertices.
      for (var i = 0; i < _deformed.Count; i++)
      {
        // Perlin noise in about [0, 1], times 3 and the strength, scales each vertex along its own
        // direction. Noise 0.5 at strength 1 gives f = 1.5, moving (0, 1, 0) to (0, 2.5, 0); at
        // strength 0 the shape rests.
        var f = Mathf.PerlinNoise(
          _offsets[i] + Time.time * 0.153f, _offsets[i + 12]
        ) * 3 * _noiseStrength;

        _deformed[i] = _uniqueVertices[i] + _uniqueVertices[i] * f;
      }

      // The update of the fill.
      for (var i = 0; i < _vertices.Length; i++)
      {
        _vertices[i] = _deformed[_indices[i]];
      }

      // Normals are recomputed because the displacement changes each face's orientation.
      _fillMesh.vertices = _vertices;
      _fillMesh.RecalculateNormals();

      // The update of the stroke.
      var strokeVertices = _strokeMesh.vertices;

      for (var i = 0; i < _edges.Count; i++)
      {
        var edge = _edges[i];
        var v0 = _vertices[edge.StartVertexIndex];
        var v1 = _vertices[edge.EndVertexIndex];
        // Each segment spans the edge between its two trim values. With both at 0 it collapses to
        // the start vertex; a growing DrawStart extends it, and a growing DrawEnd then erases it
        // from the start side.
        strokeVertices[i * 2    ] = Vector3.Lerp(v0, v1, edge.DrawStart);
        strokeVertices[i * 2 + 1] = Vector3.Lerp(v0, v1, edge.DrawEnd);
      }

      _strokeMesh.vertices = strokeVertices;

      // The rotation of the object.
      transform.localRotation *= Quaternion.Euler(
        Mathf.PerlinNoise(_offsets[0] + Time.time * 0.23f, _offsets[1]) * 0.3f - 0.15f,
        Mathf.PerlinNoise(_offsets[2] + Time.time * 0.13f, _offsets[3]) * 0.2f - 0.1f,
        Mathf.PerlinNoise(_offsets[4] + Time.time * 0.19f, _offsets[5]) * 0.1f - 0.05f
      );
    }

    private void AnimateNoiseStrength()
    {
      // Loops without end: a 3 s wait, a 4 s rise to full strength, a 5 s wait and a 12 s fall to
      // zero, giving a 24 s cycle.
      LeanTween.value(gameObject, 0, 1, 4)
        .setDelay(3)
        .setEase(LeanTweenType.easeInOutSine)
        .setOnUpdate((float value) => {
          _noiseStrength = value;
        })
        .setOnComplete(() => {
          LeanTween.value(gameObject, 1, 0, 12)
            .setDelay(5)
            .setEase(LeanTweenType.easeInOutSine)
            .setOnUpdate((float value) => {
              _noiseStrength = value;
            })
            .setOnComplete(AnimateNoiseStrength);
        });
    }

    private void StartNextEdge(int edgeIndex)
    {
      // The edge counts as moving until its draw-in resolves, which happens before it erases
      // itself.
      _movingEdgeCount++;
      var edge = _edges[edgeIndex];

      edge.Start(gameObject).Done(() => {
        _movingEdgeCount--;
        // Growth stops spreading once the style has left Stroke.
        if (_currentStyle != DrawingStyle.Stroke) return;

        // Get the connected edges with which the next edges can be started.
        var focus = _connections[_indices[edge.EndVertexIndex]];
        // The finished edge is still Moving while it erases, so its own reverse, which starts at
        // this vertex, fails the Opposite check and the path never turns straight back.
        var nextIndices = focus.Where(
          i => i != edgeIndex && !_edges[i].Moving && !_edges[i].Opposite.Moving
        ).ToArray();

        // Start if the local path loops, or if there are neither corners nor dead ends.
        if (nextIndices.Length >= 3 || _movingEdgeCount < 5)
        {
          // Every candidate starts at once, so one vertex can fan out into several paths. With
          // fewer than three candidates and five or more moving edges, the path ends here.
          foreach (var index in nextIndices) StartNextEdge(index);
        }
      });
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Prepares to change drawing style.
    /// </summary>
    /// <param name="nextStyle">Next drawing style to be drawn.</param>
    public void SetStyle(DrawingStyle nextStyle, float delay = 0, float duration = 1)
    {
      // A style set during a transition is only stored here; OnTransitionComplete picks it up when
      // the running transition ends.
      _nextStyle = nextStyle;
      _nextDelay = delay;
      _nextDuration = duration;
      UpdateStyle();
    }

    /// <summary>
    /// Updates drawing style.
    /// </summary>
    private void UpdateStyle()
    {
      log.DebugFormat("inTransition={0}, current={1}, next={2}",
        _inTransition, _currentStyle, _nextStyle);

      // Later SetStyle calls overwrite the pending style, so only the last one requested during a
      // transition is run.
      if (_inTransition || _nextStyle == _currentStyle) return;

      _inTransition = true;
      var prevStyle = _currentStyle;
      _currentStyle = _nextStyle;

      switch (prevStyle)
      {
        case DrawingStyle.Hidden:
        break;

        case DrawingStyle.Stroke:
        break;

        // Leaving Fill fades _White back to 1 over the requested duration, after the delay.
        case DrawingStyle.Fill:
          LeanTween.value(gameObject, 0, 1, _nextDuration)
            .setDelay(_nextDelay)
            .setEase(LeanTweenType.easeInOutQuad)
            .setOnUpdate((float value) => { FillAlpha = value; });
        break;
      }

      log.DebugFormat("delay={0}, duration={1}", _nextDelay, _nextDuration);

      switch (_currentStyle)
      {
        case DrawingStyle.Hidden:
          // Hidden changes no material itself; it only waits delay plus duration before
          // completing.
          Timer.SetTimeout(_nextDelay + _nextDuration, OnTransitionComplete);
        break;

        case DrawingStyle.Stroke:
          StrokeAlpha = 1;

          // Trims are reset so every segment collapses, then five random edges seed the growth at
          // once. The delay only shifts the completion timer, and the same edge may be picked
          // twice.
          foreach (var edge in _edges) edge.DrawEnd = edge.DrawStart = 0;

          for (var i = 0; i < 5; i++)
            StartNextEdge(Random.Range(0, _edges.Count));

          Timer.SetTimeout(_nextDelay + _nextDuration, OnTransitionComplete);
        break;

        case DrawingStyle.Fill:
          // After the delay, coming from Stroke draws every edge fully without erasing and fades
          // the stroke out from 1.5 s. The fill fades over a fixed 1.7 s from the same offset, so
          // with delay 0 it completes at 3.2 s; the duration argument is not used here.
          Timer.SetTimeout(_nextDelay, () => {
            var delay = 0f;

            if (prevStyle == DrawingStyle.Stroke)
            {
              foreach (var edge in _edges) edge.Start(gameObject, true);
              delay += 1.5f;

              LeanTween.value(gameObject, 1, 0, 1.7f)
                .setDelay(delay)
                .setEase(LeanTweenType.easeInOutSine)
                .setOnUpdate((float value) => { StrokeAlpha = value; });
            }

            LeanTween.value(gameObject, 1, 0, 1.7f)
              .setDelay(delay)
              .setOnUpdate((float value) => { FillAlpha = value; })
              .setOnComplete(OnTransitionComplete);
          });
        break;
      }
    }

    /// <summary>
    /// Called when a transition has been completed.
    /// </summary>
    private void OnTransitionComplete()
    {
      _inTransition = false;

      // If SetStyle changed the target meanwhile, the next transition starts at once; otherwise
      // listeners are told the settled style.
      if (_currentStyle == _nextStyle)
      {
        OnComplete(_currentStyle);
      }
      else
      {
        UpdateStyle();
      }
    }

    #endregion
  }
}
