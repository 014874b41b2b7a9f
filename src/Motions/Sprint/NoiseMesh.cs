/*
 * Builds a jittered triangle grid covering Sprint.WORLD_BOUNDS plus a margin, with one random
 * colour per triangle and a random depth per vertex. Every frame it rebuilds all vertex positions
 * from that rest shape. Depth is multiplied by a noise strength that fades in. Near the Modifier
 * collider's bounds, depth is flattened by the modifier strength. A travelling wave band,
 * randomised each interval, lifts vertices and records its closeness in the green channel.
 * Enable/DisableModifier cross-fade modifier and wave strength. LateUpdate hands the mirror
 * camera's view rectangle and texture to the material. Modifier and MirrorCamera are read without
 * null checks, so they must be set before the first Update.
 */
using System.Collections.Generic;
using LyricSpeaker.Util;
using UnityEngine;

namespace LyricSpeaker.Motions.Sprint {
  class NoiseMesh : MonoBehaviour {
    Mesh _mesh;
    List<Vector3> _vertices;
    List<Vector3> _originalVertices;
    List<Color> _colors;
    Material _material;

    /// <summary>
    /// Radius of the modifier's influence in world units, used squared to compare with SqrDistance.
    /// </summary>
    readonly float _falloff = 3f;
    float _modifierStrength;
    float _noiseStrength;

    public float _waveIntervalSecs = 2f;
    float _waveRotation;
    float _waveWidth = 5f;
    float _waveMovingRange = 20;
    float _waveStrength = 1f;
    float _waveAmplifier = 1f;
    AnimationCurve _waveCurve;

    public Collider Modifier { get; set; }
    public Camera MirrorCamera { get; set; }
    public Texture MirrorTexture { get; set; }
    public bool Inverted { get; set; }

    public Bounds Bounds => _mesh.bounds;

    void Start() {
      _waveRotation = Random.value * Mathf.PI;

      _vertices = new List<Vector3>();
      _colors = new List<Color>();

      // Columns are 1.2 apart. Each cell is four triangles fanned around a centre vertex, reaching
      // up and down by step (about 0.346) and spanning height (about 0.693) per row.
      float step = 0.6f * Mathf.Tan(Mathf.PI / 6f);
      float height = step * 2f;
      int width = Mathf.CeilToInt((Sprint.WORLD_BOUNDS.size.x + 6) / 1.2f);
      int count = Mathf.CeilToInt((Sprint.WORLD_BOUNDS.size.y + 6) / height);
      float startX = -(width - 1) * 1.2f * 0.5f;
      float startY = -(count - 1) * height * 0.5f;
      // Vertices per column: 12 per cell times count cells. Subtracting it from o reaches the same
      // cell in the previous column.
      int fullWidth = count * 3 * 4;
      
      for (int i = 0; i < width; i++) {
        for (int j = 0; j < count; j++) {
          // Vertices are never shared (the index buffer is the identity), so each triangle gets
          // its own three. Corners shared with a neighbour copy that neighbour's jittered vertex
          // so the seams stay closed: the previous column's vertices 11 and 9, or the cell below's
          // vertices 0, 10 and 11 via o-12, o-2 and o-1.
          int o = _vertices.Count;
          if (i == 0)
            _vertices.Add(NewVertex(startX + i * 1.2f - 0.6f, startY + j * height + step));
          else _vertices.Add(_vertices[o - fullWidth + 11]);
          _vertices.Add(NewVertex(startX + i * 1.2f + 0.0f, startY + j * height));
          if (j == 0) {
            if (i == 0)
              _vertices.Add(NewVertex(startX + i * 1.2f - 0.6f, startY + j * height - step));
            else _vertices.Add(_vertices[o - fullWidth + 9]); // left bottom
          } else {
            _vertices.Add(_vertices[o - 12]);
          }
          _vertices.Add(_vertices[o + 2]);
          _vertices.Add(_vertices[o + 1]);

          if (j == 0)
            _vertices.Add(NewVertex(startX + i * 1.2f + 0.0f, startY + j * height - height));
          else _vertices.Add(_vertices[o - 2]);
          _vertices.Add(_vertices[o + 5]);
          _vertices.Add(_vertices[o + 4]);

          if (j == 0)
            _vertices.Add(NewVertex(startX + i * 1.2f + 0.6f, startY + j * height - step));
          else _vertices.Add(_vertices[o - 1]);
          _vertices.Add(_vertices[o + 8]);
          _vertices.Add(_vertices[o + 7]);
          _vertices.Add(NewVertex(startX + i * 1.2f + 0.6f, startY + j * height + step));

          // The same colour on all three vertices of each of the cell's four triangles makes every
          // triangle one flat colour.
          for (int m = 0; m < 4; m++) {
            Color c = new Color(Random.value, Random.value, Random.value, 1);
            _colors.Add(c);
            _colors.Add(c);
            _colors.Add(c);
          }
        }
      }

      int[] indices = new int[_vertices.Count];
      for (int i = 0; i < _vertices.Count; i++) {
        indices[i] = i;
      }

      _mesh = new Mesh();
      _mesh.SetVertices(_vertices);
      _mesh.SetIndices(indices, MeshTopology.Triangles, 0);
      _mesh.SetColors(_colors);
      _mesh.MarkDynamic();
      _mesh.Optimize();
      // Rest shape. Update always rebuilds from it, so deformations never accumulate. It and the
      // colours are read back after Optimize, which may reorder the vertices, so Update's writes
      // by index land on the same vertices.
      _originalVertices = new List<Vector3>(_mesh.vertices);
      _colors = new List<Color>(_mesh.colors);
      _mesh.RecalculateBounds();
      _mesh.RecalculateNormals();

      MeshFilter filter = gameObject.AddComponent<MeshFilter>();
      filter.sharedMesh = _mesh;

      _material = new Material(Shader.Find("Lyric Speaker/Motions/Sprint/Reflection"));
      // Read once here, so Inverted has to be set before Start runs.
      _material.SetFloat("_Inverted", System.Convert.ToSingle(this.Inverted));
      // Fades the material in over 1 s while the noise strength stays 0 for the first second, so
      // the mesh first appears flat.
      LeanTween.value(this.gameObject, 0f, 1f, 1f).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float v) => {
        _material.SetFloat("_Alpha", v);
      });
      MeshRenderer renderer = gameObject.AddComponent<MeshRenderer>();
      renderer.sharedMaterial = _material;

      AnimationCurve curve = new AnimationCurve();
      curve.AddKey(new Keyframe(0, 0, 0, 0));
      curve.AddKey(new Keyframe(0.2088f, 0.9981f, 0, 0));
      curve.AddKey(new Keyframe(0.4406f, 0.0710f, -2.5336f, -2.5336f));
      curve.AddKey(new Keyframe(1, 0, -0.0239f, -0.0239f));
      _waveCurve = curve;

      LeanTween.value(this.gameObject, 0f, 1f, 2f).setDelay(1f).setEase(LeanTweenType.easeInOutSine).
        setOnUpdate((float v) => {
          _noiseStrength = v;
        });
    }

    Vector3 NewVertex(float x, float y) {
      return new Vector3(x + Random.Range(-0.2f, 0.2f), y + Random.Range(-0.2f, 0.2f), -0.5f - Random.value);
    }

    public void EnableModifier() {
      // Starts from the current strength so a reversal mid-fade continues smoothly. Wave strength
      // stays one minus modifier strength, so the wave fades out as the modifier takes over.
      LeanTween.value(this.gameObject, _modifierStrength, 1f, 1f).setEase(LeanTweenType.easeInOutSine).setOnUpdate(
        (float v) => {
          _modifierStrength = v;
          _waveStrength = 1f - v;
        });
    }

    public void DisableModifier() {
      LeanTween.value(this.gameObject, _modifierStrength, 0f, 1f).setEase(LeanTweenType.easeInOutSine).setOnUpdate(
        (float v) => {
          _modifierStrength = v;
          _waveStrength = 1f - v;
        });
    }
    /// <summary>
    /// Starts at the lowest float so the first frame never counts as a wrap of t.
    /// </summary>
    float prevT = float.MinValue;
    void Update() {
      Bounds modifierBounds = Modifier.bounds;
      float fsqr = _falloff * _falloff;
      float t = ((Time.time % _waveIntervalSecs) / _waveIntervalSecs) - 0.5f; // -0.5 ~ 0.5
      // t falling below its previous value means a new interval began, which re-rolls the wave's
      // amplitude, angle and width.
      if(t < prevT) {
        _waveAmplifier = Random.Range(0.5f, 1.5f);
        _waveRotation += Random.Range(-0.5f, 0.5f);
        _waveWidth = Random.Range(5f, 10f);
      }
      prevT = t;

      // The band centre moves from -10 to 10 along the rotated axis over each interval.
      float moving = t * _waveMovingRange;
      float sin = Mathf.Sin(_waveRotation);
      float cos = Mathf.Cos(_waveRotation);

      // Envelope: (1 - |t|/0.5)*2 clamped to 0..1 is 1 while |t| is at most 0.25, then falls to 0
      // at the ends. For example, t = 0.4 gives 0.4.
      float ws = _waveStrength * _waveAmplifier * Mathf.Clamp01((1f - (Mathf.Abs(t) / 0.5f)) * 2f);

      for (int i = 0; i < _originalVertices.Count; i++) {
        Vector3 v = _originalVertices[i];

        if (_modifierStrength > 0) {
          float dist = modifierBounds.SqrDistance(v);
          if (dist <= fsqr) {
            // Scales depth towards zero by closeness. At full strength, distance 0 flattens it
            // completely and distance 1.5 halves it.
            v.z *= 1f - ((1f - Mathf.Sqrt(dist) / _falloff) * _modifierStrength);
          }
        }

        v.z *= _noiseStrength;

        Color c = _colors[i];
        // Green is reset for every vertex so it only marks the wave band, at 1 on the band's
        // centre line and 0 at its edges.
        c.g = 0;

        if (_waveStrength > 0) {
          float vx = v.x - modifierBounds.center.x;
          float vy = v.y - modifierBounds.center.y;

          // rx is the vertex's offset from the modifier centre projected onto the wave direction.
          float rx = vx * cos - vy * sin;
          float waveOffset = rx - moving;
          if (-_waveWidth < waveOffset && waveOffset < _waveWidth) {
            c.g = 1 - (Mathf.Abs(waveOffset) / _waveWidth);

            // Maps waveOffset from +width..−width onto curve time 0..1.
            float w = _waveCurve.Evaluate(-waveOffset / _waveWidth * 0.5f + 0.5f);
            w *= ws;
            // With w at 1, depth becomes 0.8 of itself plus 0.3.
            v.z *= 1 - w * 0.2f;
            v.z += w * 0.3f;
          }
        }

        _vertices[i] = v;
        _colors[i] = c;
      }

      _mesh.SetVertices(_vertices);
      _mesh.SetColors(_colors);
      // Normals are recomputed every frame because the depths changed.
      _mesh.RecalculateNormals();
    }

    void LateUpdate() {
      if (MirrorCamera.transform.hasChanged) {
        Vector3 camPos = MirrorCamera.transform.position;
        // Half height of the camera's view at a distance equal to its |z|. For example, fov 60 at
        // z = -10 gives about 5.77, and halfW is about 10.26 at 16:9.
        float halfH = Mathf.Tan(Mathf.Deg2Rad * MirrorCamera.fieldOfView / 2) * Mathf.Abs(camPos.z);
        float halfW = halfH * MirrorCamera.aspect;
        _material.SetVector("_TexRange", new Vector4(camPos.x - halfW, camPos.y - halfH, camPos.x + halfW, camPos.y + halfH));
        _material.SetTexture("_MirrorTex", this.MirrorTexture);
        // Clearing the flag means the material is only updated again after the camera's transform
        // changes.
        MirrorCamera.transform.hasChanged = false;
      }
    }

    void OnDestroy() {
      // Cancels the tweens first, since their callbacks write to _material. The mesh and material
      // were created in code, so they are destroyed explicitly rather than with the GameObject.
      LeanTween.cancel(gameObject);
      Destroy(_material);
      _material = null;
      Destroy(_mesh);
      _mesh = null;
    }
  }
}
