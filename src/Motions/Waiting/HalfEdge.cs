using System;
using RSG;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Motions.Waiting
{
  /// <summary>
  /// Half-edge record.
  /// </summary>
  class HalfEdge
  {
    #region Public properties

    /// <summary>
    /// Gets the local start vertex index.
    /// </summary>
    /// <value>The local start vertex index.</value>
    public int StartVertexIndex { get; private set; }

    /// <summary>
    /// Gets the local end vertex index.
    /// </summary>
    /// <value>The local end vertex index.</value>
    public int EndVertexIndex { get; private set; }

    /// <summary>
    /// Gets or sets the draw trim value of the start side vertex.
    /// </summary>
    /// <value>The draw trim value of the start side vertex in [0, 1].</value>
    public float DrawStart { get; set; }

    /// <summary>
    /// Gets or sets the draw trim value of the end side vertex.
    /// </summary>
    /// <value>The draw trim value of the end side vertex in [0, 1].</value>
    public float DrawEnd { get; set; }

    /// <summary>
    /// Gets or sets the opposite half-edge.
    /// </summary>
    /// <value>The opposite half-edge.</value>
    public HalfEdge Opposite { get; set; }

    /// <summary>
    /// Gets a value indicating whether is moving.
    /// </summary>
    /// <value><c>true</c> if moving; otherwise, <c>false</c>.</value>
    public bool Moving { get; private set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="HalfEdge"/> class.
    /// </summary>
    /// <param name="startVertexIndex">Local start vertex index.</param>
    /// <param name="endVertexIndex">Local end vertex index.</param>
    public HalfEdge(int startVertexIndex, int endVertexIndex)
    {
      StartVertexIndex = startVertexIndex;
      EndVertexIndex = endVertexIndex;
      // With both trims at zero, an unstarted edge draws as a point at its start vertex.
      DrawEnd = DrawStart = 0;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Draws DrawStart from 0 to 1 over 0.3–0.4 s (1 s with dontErase) after a 0.1–0.35 s delay,
    /// then resolves. Without dontErase, DrawEnd follows after 0–0.5 s to erase, and Moving stays
    /// true until that ends. With dontErase the line stays fully drawn.
    /// </summary>
    public IPromise Start(GameObject go, bool dontErase = false)
    {
      var promise = new Promise();

      DrawEnd = DrawStart = 0;
      Moving = true;

      LeanTween.value(
        go,
        0, 1,
        dontErase ? 1 : Random.Range(0.3f, 0.4f)
      )
        .setDelay(Random.Range(0.1f, 0.35f))
        .setEase(LeanTweenType.easeOutSine)
        .setOnUpdate((float v) => { DrawStart = v; })
        .setOnComplete(() => {
          // Resolve runs before Moving changes, so Done handlers still see this edge as moving.
          promise.Resolve();

          if (!dontErase)
          {
            LeanTween.value(go, 0, 1, Random.Range(0.3f, 0.4f))
              .setDelay(Random.Range(0.0f, 0.5f))
              .setEase(LeanTweenType.easeOutSine)
              .setOnUpdate((float v) => { DrawEnd = v; })
              .setOnComplete(() => { Moving = false; });
          }
          else
          {
            Moving = false;
          }
        });

      return promise;
    }

    #endregion

    #region Object methods

    public override string ToString()
    {
      return String.Format("[HalfEdge s={0}, e={1}]",
          StartVertexIndex, EndVertexIndex);
    }

    #endregion
  }
}
