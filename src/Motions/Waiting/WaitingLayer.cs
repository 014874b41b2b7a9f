/*
 * Hosts the waiting animation. Init records the layer as a static instance, spawns the icosahedron
 * prefab under it on this layer's ID, sets up the camera, and leaves the layer inactive. SetStyle
 * activates the layer for any visible style and forwards to the icosahedron, whose completion of
 * Hidden deactivates the layer again.
 */
using LyricSpeaker.Rendering;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Motions.Waiting
{
  /// <summary>
  /// Waiting motion.
  /// </summary>
  public class WaitingLayer : Layer
  {
    #region Singleton

    private static WaitingLayer _instance;

    /// <summary>
    /// Gets the unique instance.
    /// </summary>
    /// <value>The unique instance.</value>
    public static WaitingLayer Instance {
      get { return _instance; }
    }

    #endregion

    #region Public members

    public FlabbyIcosa _icosa;

    #endregion

    #region Private members

    private float[] _offsets;

    #endregion

    #region Implementations of the Lyrics interface

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    public override void Init()
    {
      base.Init();
      // The most recently initialised layer replaces any earlier instance.
      _instance = this;

      _offsets = new float[] {
        Random.value * 1000,
        Random.value * 1000,
        Random.value * 1000,
        Random.value * 1000
      };

      var icosaPrefab = Resources.Load<GameObject>("Motions/Waiting/Icosahedron");
      var icosaObject = Instantiate(icosaPrefab);
      icosaObject.transform.SetParent(transform);
      icosaObject.layer = ID;

      _icosa = icosaObject.GetComponent<FlabbyIcosa>();

      // Only Hidden deactivates the layer, so every other completed style keeps it visible.
      _icosa.OnComplete += (style) => {
        if (style == DrawingStyle.Hidden) gameObject.SetActive(false);
      };

      _camera.backgroundColor = Color.white;
      _camera.fieldOfView = 45;
      _camera.nearClipPlane = 0.01f;
      _camera.farClipPlane = 10;

      gameObject.SetActive(false);
    }

    public void SetStyle(DrawingStyle nextStyle, float delay = 0, float duration = 1)
    {
      // Any style but Hidden shows the layer; finishing Hidden deactivates it again.
      if (nextStyle != DrawingStyle.Hidden) gameObject.SetActive(true);
      _icosa.SetStyle(nextStyle, delay, duration);
    }

    #endregion
  }
}
