// -----------------------------------------------------------------------
// StatusText.cs
// -----------------------------------------------------------------------
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.UI.Element
{
    /// <summary>
    /// Holds font options and two strings that default to empty rather than null.
    /// </summary>
    class StatusTextCreateOption
    {
        public CompositeFontOption[] FontOption { get; set; }
        string _text = string.Empty;
        public string Text { get { return _text; } set { _text = value; } }
        string _loadText = string.Empty;
        public string LoadText { get { return _loadText; } set { _loadText = value; } }
    }

    /// <summary>
    /// A black, centered SDF text line paired with a stencil backing quad. It slides up into view,
    /// can blink as an alert, can swap its text in place, and on Hide slides down and destroys
    /// itself. Build must run before Replace, Show or Hide.
    /// </summary>
    class StatusText : MonoBehaviour
    {
        const float _stencilBackWidthScale = 1.2f;

        SDFTextMesh _textMesh;
        GameObject _stencilBack;
        ShapeMeshBuilder _stencilBackMesh;
        Material _stencilBackMaterial;
        GameObject _parent;
        bool _alert = false;
        float _alertStartTime = 0.0f;
        float _preAlertTime = 0.0f;
        float _vMargin;
        float _offsetY;

        /// <summary>
        /// Creates two lines in sequence with stencil ids 1 and 2, so each text and its StencilBack
        /// share their own stencil value. Callback runs once, after both font loads, and gets a
        /// null entry for any empty option.
        /// </summary>
        public static void CreateMulti( NotificationTextCreateOption[] options, Action<StatusText[]> callback )
        {
            if ( options.Length != 2 )
                throw new UnityException( string.Format( @"options.Length {0}. It's not match to {1}", options.Length, 2 ) );
            var lines = new StatusText[2];
            Create( options[0], 1, ( text1 ) => {
                Create( options[1], 2, ( text2 ) => {
                    lines[0] = text1;
                    lines[1] = text2;
                    callback( lines );
                } );
            } );
        }
        /// <summary>
        /// Empty text calls back with null at once and creates nothing. Otherwise the component is
        /// added when the font atlas arrives.
        /// </summary>
        public static void Create( NotificationTextCreateOption option, int stencilId, Action<StatusText> callback )
        {
            if ( option.Text == string.Empty )
            {
                callback( null );
                return;
            }

            // Create GameObject
            var gameObject = new GameObject( "StatusText" );
            gameObject.AddComponent<MeshFilter>();
            var meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
            meshRenderer.lightProbeUsage = LightProbeUsage.Off;
            meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

            // Setup font and text
            SDFFontLoader.Load( option.FontOption, option.LoadText, atlas => {
                // Setup SDFTextMesh
                var textMesh = gameObject.AddComponent<SDFTextMesh>();
                textMesh.DestroyAtlas = true;
                textMesh.Atlas = atlas;
                textMesh.gameObject.layer = 5; // UI layer
                // The same id is stored in StencilId, and Build writes it into the StencilBack
                // material, pairing this text with its backing quad.
                textMesh.SharedMaterial.SetFloat( @"_Stencil", stencilId );
                textMesh.SharedMaterial.SetFloat( @"_StencilComp", 3 );
                textMesh.Color = Color.black;
                textMesh.Text = option.Text;
                textMesh.HorizontalAlign = HorizontalAlign.Center;

                // Setup StatusText
                var statusText = gameObject.AddComponent<StatusText>();
                statusText._textMesh = textMesh;
                statusText.StencilId = stencilId;
                callback( statusText );
            } );
        }

        /// <summary>
        /// While alert is on, time counts from _alertStartTime. The test (time / 2) % 2 ≥ 1 holds
        /// for time in [2, 4) of each 4 s cycle. The integer comparison passes only on the frame a
        /// whole second is crossed. So a blink starts near 2 s and 3 s, then 6 s and 7 s, and so
        /// on.
        /// </summary>
        void Update()
        {
            if ( _alert && _textMesh.Text != null )
            {
                var time = Time.time - _alertStartTime;
                if ( 1.0f <= ( time / 2.000f ) % 2.000f &&
                    (int)_preAlertTime < (int)time )
                {
                    // Each blink lasts 0.8 s: alpha falls from 1 to 0 in the first half and rises
                    // back in the second. Value 0.25 and value 0.75 both give alpha 0.5, and the
                    // color is forced to black.
                    LeanTween.value( this.gameObject, 0.0f, 1.0f, 0.8f )
                        .setEase( LeanTweenType.linear )
                        .setOnUpdate( ( float value ) => {
                            if ( value < 0.5f )
                            {
                                var fadeOut = value * 2.0f;
                                _textMesh.Color = new Color( 0.0f, 0.0f, 0.0f, 1.0f - fadeOut );
                            }
                            else
                            {
                                var fadeIn = ( value - 0.5f ) * 2.0f;
                                _textMesh.Color = new Color( 0.0f, 0.0f, 0.0f, fadeIn );
                            }
                        } );
                }
                // Stored every frame so the next frame can detect a whole-second crossing.
                _preAlertTime = time;
            }
        }

        /// <summary>
        /// Destroys the text's GameObject together with the stencil backing mesh, material and
        /// object created in Build.
        /// </summary>
        void OnDestroy()
        {
            // Dispose Lyric
            Destroy( _textMesh.gameObject );
            _textMesh = null;

            // Dispose Stencil
            if ( _stencilBackMesh != null )
                Destroy( _stencilBackMesh.Mesh );
            _stencilBackMesh = null;
            Destroy( _stencilBackMaterial );
            _stencilBackMaterial = null;
            Destroy( _stencilBack );
            _stencilBack = null;
        }

        public string Text { get { return _textMesh.Text; } set { _textMesh.Text = value; } }
        /// <summary>
        /// Set after Build, which draws black.
        /// </summary>
        public Color FontColor { set { _textMesh.Color = value; } }
        public float Width { get { return _textMesh.Bounds.size.x; } }
        /// <summary>
        /// Computed from line metrics rather than bounds. LineHeight 1, atlas LineHeight 1.2, size
        /// 30 and two lines split by '\n' give 1 × 1.2 × 30 × 2 = 72.
        /// </summary>
        public float Height { get { return _textMesh.LineHeight * _textMesh.Atlas.LineHeight * _textMesh.Size * Text.Split('\n').Length; } }
        /// <summary>
        /// There is no box width here, so this is the full text width.
        /// </summary>
        public float OverflowWidth { get { return _textMesh.Bounds.size.x; } }
        public int StencilId { get; set; }

        /// <summary>
        /// Builds the black text mesh, places it below the parent's origin by one line height plus
        /// margins, and hides it. It then creates the invisible StencilBack quad that covers the
        /// text's bounds at the same position.
        /// </summary>
        public void Build( float size, float vMargin, float tracking, GameObject parent, float offsetY = 0.0f )
        {
            _vMargin = vMargin;
            _offsetY = offsetY;
            _parent = parent;

            // Setup Lyric
            _textMesh.Color = new Color( 0.0f, 0.0f, 0.0f, 1.0f );
            _textMesh.LineHeight = 1.0f;
            _textMesh.Size = size;
            _textMesh.Tracking = tracking;
            _textMesh.BuildMesh();
            _textMesh.transform.SetParent( _parent.transform, false );
            // Example: LineHeight 1, atlas LineHeight 1.2, size 30, vMargin 8 and offsetY 0 give y
            // = -(36 + 8) = -44.
            _textMesh.transform.localPosition = new Vector3( 0.0f, -( _textMesh.LineHeight * _textMesh.Atlas.LineHeight * _textMesh.Size + _vMargin + _offsetY ), 0.0f );
            _textMesh.gameObject.SetActive( false );

            // Setup Stencil back
            _stencilBack = new GameObject( @"StencilBack" );
            _stencilBack.layer = 5;  // UI layer
            var backRt = _stencilBack.AddComponent<RectTransform>();
            // The backing quad copies the text's local position and is built from the text bounds'
            // min corner and size, so it covers the text's area. SetParent with false at the end
            // keeps this local position under _parent.
            backRt.localPosition = _textMesh.transform.localPosition;
            backRt.pivot = new Vector2( 0.5f, 0.5f );
            backRt.anchorMin = new Vector2( 0.5f, 0.5f );
            backRt.anchorMax = new Vector2( 0.5f, 0.5f );
            _stencilBackMesh = new ShapeMeshBuilder();
            _stencilBackMesh.Rectangle( _textMesh.Bounds.min.x, _textMesh.Bounds.min.y,
                _textMesh.Bounds.size.x, _textMesh.Bounds.size.y );
            _stencilBackMesh.Update();
            var backMf = _stencilBack.AddComponent<MeshFilter>();
            backMf.sharedMesh = _stencilBackMesh.Mesh;
            // Color alpha is 0 and _Stencil is set to StencilId. Queue 1000 is Unity's Background
            // queue, so the quad draws before anything in the Geometry and Transparent queues.
            _stencilBackMaterial = new Material( Shader.Find( @"Lyric Speaker/Alpha Mask" ) );
            _stencilBackMaterial.SetColor( @"_Color", new Color( 1.0f, 1.0f, 1.0f, 0 ) );
            _stencilBackMaterial.SetFloat( @"_ColorMask", (float)ColorWriteMask.All );
            _stencilBackMaterial.SetFloat( @"_Stencil", StencilId );
            _stencilBackMaterial.renderQueue = 1000;

            var backMr = _stencilBack.AddComponent<MeshRenderer>();
            backMr.sharedMaterial = _stencilBackMaterial;
            backMr.shadowCastingMode = ShadowCastingMode.Off;
            backMr.receiveShadows = false;
            backMr.lightProbeUsage = LightProbeUsage.Off;
            backMr.reflectionProbeUsage = ReflectionProbeUsage.Off;
            _stencilBack.transform.SetParent( _parent.transform, false );
        }

        /// <summary>
        /// Swaps the text in place after Build. It rebuilds the mesh, then recomputes y using the
        /// new offsetY and the vMargin kept from Build. Finally it moves and rebuilds the
        /// StencilBack to fit the new bounds.
        /// </summary>
        public void Replace( string text, float offsetY = 0.0f )
        {
            _offsetY = offsetY;
            _textMesh.Text = text;
            _textMesh.BuildMesh();
            _textMesh.transform.localPosition = new Vector3( 0.0f, -( _textMesh.LineHeight * _textMesh.Atlas.LineHeight * _textMesh.Size + _vMargin + _offsetY ), 0.0f );

            var rt = _stencilBack.GetComponent<RectTransform>();
            rt.localPosition = _textMesh.transform.localPosition;
            rt.pivot = new Vector2( 0.5f, 0.5f );
            rt.anchorMin = new Vector2( 0.5f, 0.5f );
            rt.anchorMax = new Vector2( 0.5f, 0.5f );
            // Cleared first, then rebuilt from the new text bounds.
            _stencilBackMesh.Clear();
            _stencilBackMesh.Rectangle( _textMesh.Bounds.min.x, _textMesh.Bounds.min.y,
                _textMesh.Bounds.size.x, _textMesh.Bounds.size.y );
            _stencilBackMesh.Update();
            _stencilBack.GetComponent<MeshFilter>().sharedMesh = _stencilBackMesh.Mesh;
        }

        /// <summary>
        /// Moves the text one bounds height below its built y, activates it and eases it back up to
        /// that y. For example, preY -44 and height 30 start it at -74.
        /// </summary>
        public void Show( float duration, bool alert = false )
        {
            _alert = alert;
            var moveY = _textMesh.Bounds.size.y;
            var preY = _textMesh.transform.localPosition.y;
            _textMesh.transform.localPosition = new Vector3( _textMesh.transform.localPosition.x, preY - moveY, _textMesh.transform.localPosition.z );
            _textMesh.gameObject.SetActive( true );

            // Upward Moving
            LeanTween.value( this.gameObject, 0.0f, 1.0f, duration )
                .setEase( LeanTweenType.easeOutCubic )
                .setOnUpdate( ( float value ) => {
                    // Reset on every frame of the tween, so the alert cycle in Update counts from
                    // the last frame of this animation.
                    _alertStartTime = Time.time;
                    _textMesh.transform.localPosition = new Vector3( _textMesh.transform.localPosition.x, preY - moveY + value * moveY, _textMesh.transform.localPosition.z );
                } );
        }
        
        /// <summary>
        /// Eases the text down by 1.4 times its bounds height, e.g. 30 × 1.4 = 42 below its current
        /// y, then destroys the GameObject, which triggers OnDestroy.
        /// </summary>
        public void Hide( float duration )
        {
            var moveY = _textMesh.Bounds.size.y;
            var preY = _textMesh.transform.localPosition.y;

            LeanTween.value( this.gameObject, 0.0f, 1.0f, duration )
                .setEase( LeanTweenType.easeInOutCubic )
                .setOnUpdate( ( float value ) => {
                    _textMesh.transform.localPosition = new Vector3( _textMesh.transform.localPosition.x, preY - value * moveY * 1.4f, _textMesh.transform.localPosition.z );
                } ).setOnComplete( () => {
                Destroy( this.gameObject );
            } );
        }
    }
}
