/*
 * Draws a 3-unit-tall bar at the top-left of its parent rect through a CanvasRenderer with an
 * inverting material, and plays it in a loop. Each cycle scales it in from zero width over 1 s
 * while alpha fades from 1 to 0 over 1.2 s after a 0.8 s delay. The fade's completion starts the
 * next cycle, or destroys the object once Stop has been called. Setting Width resizes the rect at
 * once and flags the mesh, which Update redraws on the next frame.
 */
using System;
using UnityEngine;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.UI.Element
{
    class Underline : MonoBehaviour
    {
        float _width = 100.0f;

        /// <summary>
        /// Setting Y also resets the anchored x to 0.
        /// </summary>
        public float Y { get { return _transform.anchoredPosition.y; } set { _transform.anchoredPosition = new Vector2( 0.0f, value ); } }
        public float Width
        {
            get { return _width; }
            set
            {
                // Setting the same width is ignored. Since _width starts at 100 and Awake draws
                // nothing, a mesh first appears when Width is set to a different value.
                if ( !_width.Equals( value ) )
                {
                    _width = value;
                    _needsRedraw = true;
                    var offsetMax = _transform.offsetMax;
                    offsetMax.x = _width;
                    _transform.offsetMax = offsetMax;
                }
            }
        }

        bool _needsRedraw;
        RectTransform _transform;
        ShapeMeshBuilder _shape;
        Material _material;
        CanvasRenderer _renderer;
        bool _stop = false;
        LTDescr _alphaTween;

        /// <summary>
        /// Reads and writes the alpha of the material's _Color; the setter forces RGB to white.
        /// </summary>
        float Alpha
        {
            get { return _material.GetColor( @"_Color" ).a; }
            set { _material.SetColor( @"_Color", new Color( 1, 1, 1, value ) ); }
        }

        void Awake()
        {
            _transform = gameObject.AddComponent<RectTransform>();
            _transform.anchorMin = new Vector2( 0.0f, 1.0f );
            _transform.anchorMax = new Vector2( 0.0f, 1.0f );
            _transform.pivot = new Vector2( 0.0f, 1.0f );
            // Starts as a 1 × 3 rect hanging below the top-left anchor, hidden by zero X scale
            // until Animate scales it in.
            _transform.offsetMin = new Vector2( 0.0f, -3.0f );
            _transform.offsetMax = new Vector2( 1.0f, 0.0f );
            _shape = new ShapeMeshBuilder();
            _material = new Material( Shader.Find( @"Lyric Speaker/Invert" ) );
            _renderer = gameObject.AddComponent<CanvasRenderer>();
            _renderer.materialCount = 1;
            _renderer.SetMaterial( _material, null );
            _transform.localScale = new Vector3( 0.0f, 1.0f, 1.0f );
        }
        void Start()
        {
            Animate();
        }
        void Animate()
        {
            transform.localScale = new Vector3( 0, 1, 1 );
            LeanTween.scaleX( this.gameObject, 1.0f, 1.0f ).setEase( LeanTweenType.easeOutExpo );
            Alpha = 1.0f;
            _alphaTween = LeanTween.value( this.gameObject, 1.0f, 0.0f, 1.2f ).setDelay( 0.8f ).setEase( LeanTweenType.easeOutSine )
                .setOnUpdate( ( float value ) => { Alpha = value; } )
                .setOnComplete( () => { if ( _stop ) Destroy( gameObject ); else Animate(); } );
        }
        /// <summary>
        /// Removes the remaining delay and shortens the running fade to 0.5 s. When that fade
        /// completes it sees _stop and destroys the object instead of looping.
        /// </summary>
        public void Stop()
        {
            _stop = true;
            _alphaTween.setDelay( 0.0f );
            _alphaTween.setTime( 0.5f );
        }
        void Update()
        {
            if ( _needsRedraw )
            {
                _needsRedraw = false;
                Draw();
            }
        }

        void Draw()
        {
            _shape.Filled = true;
            // A filled bar _width wide, spanning y -3 up to 0, matching the rect's 3-unit height.
            _shape.Rectangle( 0.0f, -3.0f, _width, 3.0f );
            _shape.Update();
            _renderer.SetMesh( _shape.Mesh );
        }

        void OnDestroy()
        {
            Destroy( _shape.Mesh );
            _shape = null;
            Destroy( _material );
            _material = null;
        }
    }
}
