// -----------------------------------------------------------------------
// NotificationText.cs
// -----------------------------------------------------------------------
using System;
using UnityEngine;
using UnityEngine.Rendering;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.UI.Element
{
    /// <summary>
    /// A white SDF text line that fades in and, when it is wider than its box, scrolls sideways
    /// under two gradation quads. Callers run Create, then Build, then BuildWithBoxWidth, then
    /// Show. Hide destroys the GameObject, which runs OnDestroy.
    /// </summary>
    class NotificationText : MonoBehaviour
    {
        /// <summary>
        /// Width of both gradation rectangles, and also the leftward offset of the end gradation
        /// inside the parent.
        /// </summary>
        const float _textureWidth = 128.0f;

        SDFTextMesh _textMesh;
        GameObject _startTextGradation, _endTextGradation;
        /// <summary>
        /// Set by Build. BuildWithBoxWidth parents the gradation objects to it, so Build has to run
        /// first.
        /// </summary>
        GameObject _parent;
        Material _startGradationMaterial, _endGradationMaterial;
        ShapeMeshBuilder _startGradationMesh, _endGradationMesh;
        /// <summary>
        /// Zero until BuildWithBoxWidth sets it, so before that OverflowWidth equals the full text
        /// width.
        /// </summary>
        float _boxWidth;
        float _vMargin;
        /// <summary>
        /// Kept from Build so BuildWithBoxWidth can place the gradations with the same vertical
        /// margins as the text.
        /// </summary>
        float _offsetY;

        /// <summary>
        /// Builds three lines one after another: each Create waits for its font-load callback
        /// before the next starts. The array is filled and passed to callback only inside the
        /// innermost callback, so callback runs once, after all three loads. An option with empty
        /// text leaves a null entry.
        /// </summary>
        public static void CreateMulti( NotificationTextCreateOption[] options, Action<NotificationText[]> callback )
        {
            // Exactly three options are required; any other count throws before anything is
            // created.
            if ( options.Length != 3 )
                throw new UnityException( string.Format( @"options.Length {0}. It's not match to {1}", options.Length, 3 ) );
            var lines = new NotificationText[3];
            Create( options[0], ( text1 ) => {
                Create( options[1], ( text2 ) => {
                    Create( options[2], ( text3 ) => {
                        lines[0] = text1;
                        lines[1] = text2;
                        lines[2] = text3;
                        callback( lines );
                    } );
                } );
            } );
        }
        /// <summary>
        /// Empty text short-circuits: callback gets null at once and no GameObject is made.
        /// Otherwise the component is attached only when SDFFontLoader.Load delivers the atlas, so
        /// callback may arrive later.
        /// </summary>
        public static void Create( NotificationTextCreateOption option, Action<NotificationText> callback )
        {
            if ( option.Text == string.Empty )
            {
                callback( null );
                return;
            }

            // Create GameObject
            var gameObject = new GameObject( "NotificationText" );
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
                // The loaded atlas is given only to this text mesh, which is flagged to destroy
                // it.
                textMesh.DestroyAtlas = true;
                textMesh.Atlas = atlas;
                textMesh.gameObject.layer = 5; // UI layer
                // These stencil values (1, and comparison 3) match the ones BuildWithBoxWidth sets
                // on both gradation materials, so the text and the gradations are tested against
                // the same stencil state.
                textMesh.SharedMaterial.SetFloat( @"_Stencil", 1 );
                textMesh.SharedMaterial.SetFloat( @"_StencilComp", 3 );
                // White only for now; Build replaces this with a gray level and zero alpha.
                textMesh.Color = Color.white;
                textMesh.Text = option.Text;

                // Setup NotificationText
                var notifText = gameObject.AddComponent<NotificationText>();
                // The private field is set from the static method, linking the new component to
                // the text mesh on the same GameObject.
                notifText._textMesh = textMesh;
                callback( notifText );
            } );
        }

        /// <summary>
        /// Releases what this instance created. The gradation objects, materials and meshes exist
        /// only if BuildWithBoxWidth found an overflow, which is why the objects and meshes are
        /// null-checked.
        /// </summary>
        void OnDestroy()
        {
            // Dispose Lyric
            Destroy( _textMesh.gameObject );
            _textMesh = null;

            // Dispose Gradation
            if ( _startTextGradation != null )
            {
                Destroy( _startTextGradation.gameObject );
                _startTextGradation = null;
            }
            if ( _endTextGradation != null )
            {
                Destroy( _endTextGradation.gameObject );
                _endTextGradation = null;
            }
            Destroy( _startGradationMaterial );
            _startGradationMaterial = null;
            Destroy( _endGradationMaterial );
            _endGradationMaterial = null;
            if ( _startGradationMesh != null )
            {
                // A mesh is a separate asset that destroying its GameObject does not free, so it
                // is destroyed explicitly.
                Destroy( _startGradationMesh.Mesh );
                _startGradationMesh = null;
            }
            if ( _endGradationMesh != null )
            {
                Destroy( _endGradationMesh.Mesh );
                _endGradationMesh = null;
            }
        }
        public string Text { get { return _textMesh.Text; } set { _textMesh.Text = value; } }
        public float Width { get { return _textMesh.Bounds.size.x; } }
        /// <summary>
        /// The text's bounds height plus the vertical margin once, e.g. 36 + 8 = 44.
        /// </summary>
        public float Height { get { return _textMesh.Bounds.size.y + _vMargin; } }
        /// <summary>
        /// Positive when the text is wider than the box, e.g. 520 − 400 = 120. BuildWithBoxWidth
        /// and Show both test overflow with 0 &lt; OverflowWidth.
        /// </summary>
        public float OverflowWidth { get { return _textMesh.Bounds.size.x - _boxWidth; } }

        /// <summary>
        /// The gray level comes from opacity and alpha is set to 0, so the text stays invisible
        /// until Show fades alpha in. The mesh is built, parented and then deactivated.
        /// </summary>
        public void Build( float size, float opacity, float vMargin, GameObject parent, float offsetY = 0.0f )
        {
            _vMargin = vMargin;
            _offsetY = offsetY;
            _parent = parent;

            // Setup Lyric
            _textMesh.Color = new Color( opacity, opacity, opacity, 0.0f );
            _textMesh.LineHeight = 1.0f;
            _textMesh.Size = size;
            _textMesh.Tracking = 20.0f;
            _textMesh.BuildMesh();
            _textMesh.transform.SetParent( _parent.transform, false );
            // Places the text below the parent's origin by ascender height plus margins. With
            // Ascender 0.8, size 40, vMargin 8 and offsetY 0: y = -(32 + 8 + 0) = -40.
            _textMesh.transform.localPosition = new Vector3( 0.0f, -( _textMesh.Atlas.Ascender * _textMesh.Size + _vMargin + _offsetY ), 0.0f );
            _textMesh.gameObject.SetActive( false );
        }

        /// <summary>
        /// Must follow Build: it uses _parent, _vMargin and _offsetY from Build, and the bounds of
        /// the built mesh.
        /// </summary>
        public void BuildWithBoxWidth( float boxWidth, float hMargin )
        {
            _boxWidth = boxWidth;
            // Shifts the text left by box width plus margin and keeps Build's y. For example,
            // boxWidth 400 and hMargin 20 give x = -420.
            _textMesh.transform.localPosition = new Vector3( -( boxWidth + hMargin ), _textMesh.transform.localPosition.y, _textMesh.transform.localPosition.z );

            // Setup Gradation when the text overflows the boxWidth
            if ( 0.0f < OverflowWidth )
            {
                // Gradation (Start)
                _startTextGradation = new GameObject( @"StartTextGradation" );
                _startTextGradation.layer = 5;  // UI layer
                var startRt = _startTextGradation.AddComponent<RectTransform>();
                // The vertical offset is 1.1 times the text's bounds height plus the same vMargin
                // and offsetY that Build used.
                startRt.localPosition = new Vector3( 0.0f, -( _textMesh.Bounds.size.y * 1.1f + _vMargin + _offsetY ), 0.0f );
                startRt.pivot = new Vector2( 1.0f, 1.0f );
                startRt.anchorMin = new Vector2( 0.0f, 1.0f );
                startRt.anchorMax = new Vector2( 0.0f, 1.0f );
                // X scale 0 keeps the start gradation invisible until Show widens it. The 1.2 Y
                // scale stretches it beyond the text height.
                startRt.localScale = new Vector3( 0.0f, 1.2f, 1.0f );
                _startGradationMesh = new ShapeMeshBuilder();
                _startGradationMesh.Rectangle( 0.0f, 0.0f, _textureWidth, _textMesh.Bounds.size.y );
                _startGradationMesh.Update();
                var startMf = _startTextGradation.AddComponent<MeshFilter>();
                startMf.sharedMesh = _startGradationMesh.Mesh;
                _startGradationMaterial = new Material( Shader.Find( @"Lyric Speaker/UI/Notification Gradation" ) );
                _startGradationMaterial.SetTexture( @"_MainTex", Resources.Load<Texture>( @"UI/LineStartGradation" ) );
                _startGradationMaterial.SetFloat( @"_Stencil", 1 );
                _startGradationMaterial.SetFloat( @"_StencilComp", 3 );
                // Queue 3100 comes after Unity's default Transparent queue (3000), so the
                // gradations draw later than anything in that queue.
                _startGradationMaterial.renderQueue = 3100;
                var startMr = _startTextGradation.AddComponent<MeshRenderer>();
                startMr.sharedMaterial = _startGradationMaterial;
                startMr.shadowCastingMode = ShadowCastingMode.Off;
                startMr.receiveShadows = false;
                startMr.lightProbeUsage = LightProbeUsage.Off;
                startMr.reflectionProbeUsage = ReflectionProbeUsage.Off;
                // Passing false keeps the local position assigned above, now relative to _parent.
                _startTextGradation.transform.SetParent( _parent.transform, false );

                // Gradation (End)
                _endTextGradation = new GameObject( @"EndTextGradation" );
                _endTextGradation.layer = 5;  // UI layer
                var endRt = _endTextGradation.AddComponent<RectTransform>();
                // Same height as the start quad, but shifted left by one texture width and at full
                // X scale, so the end gradation is visible from the start.
                endRt.localPosition = new Vector3( -_textureWidth, -( _textMesh.Bounds.size.y * 1.1f + _vMargin + _offsetY ), 0.0f );
                endRt.pivot = new Vector2( 1.0f, 1.0f );
                endRt.anchorMin = new Vector2( 1.0f, 1.0f );
                endRt.anchorMax = new Vector2( 1.0f, 1.0f );
                endRt.localScale = new Vector3( 1.0f, 1.2f, 1.0f );
                _endGradationMesh = new ShapeMeshBuilder();
                _endGradationMesh.Rectangle( 0.0f, 0.0f, _textureWidth, _textMesh.Bounds.size.y );
                _endGradationMesh.Update();
                var endMf = _endTextGradation.AddComponent<MeshFilter>();
                endMf.sharedMesh = _endGradationMesh.Mesh;
                _endGradationMaterial = new Material( Shader.Find( @"Lyric Speaker/UI/Notification Gradation" ) );
                _endGradationMaterial.SetTexture( @"_MainTex", Resources.Load<Texture>( @"UI/LineEndGradation" ) );
                _endGradationMaterial.SetFloat( @"_Stencil", 1 );
                _endGradationMaterial.SetFloat( @"_StencilComp", 3 );
                _endGradationMaterial.renderQueue = 3100;
                var endMr = _endTextGradation.AddComponent<MeshRenderer>();
                endMr.sharedMaterial = _endGradationMaterial;
                endMr.shadowCastingMode = ShadowCastingMode.Off;
                endMr.receiveShadows = false;
                endMr.lightProbeUsage = LightProbeUsage.Off;
                endMr.reflectionProbeUsage = ReflectionProbeUsage.Off;
                _endTextGradation.transform.SetParent( _parent.transform, false );
            }
        }

        /// <summary>
        /// Activates the text, then over duration eases it from 20 units above its built y down to
        /// that y while alpha rises from 0 to 1. At value 0.5 the offset is 10 and alpha is 0.5.
        /// </summary>
        public void Show( float duration, float overflowScrollDuration, float overflowScrollWidth )
        {
            _textMesh.gameObject.SetActive( true );
            var preY = _textMesh.transform.localPosition.y;

            // Upward Moving
            LeanTween.value( this.gameObject, 0.0f, 1.0f, duration )
                .setEase( LeanTweenType.easeOutCubic )
                .setOnUpdate( ( float value ) => {
                    _textMesh.transform.localPosition = new Vector3( _textMesh.transform.localPosition.x, preY + ( 1.0f - value ) * 20, _textMesh.transform.localPosition.z );
                    var color = _textMesh.Color;
                    color.a = value;
                    _textMesh.Color = color;
                } );
            // Overflow Scroll
            if ( 0.0f < OverflowWidth )
            {
                // X is captured when Show is called, so the scroll subtracts from the position
                // BuildWithBoxWidth set. After a 2 s delay the text slides left linearly by
                // overflowScrollWidth over overflowScrollDuration.
                var defPosX = _textMesh.transform.localPosition.x;
                LeanTween.value( this.gameObject, 0.0f, overflowScrollWidth, overflowScrollDuration )
                    .setDelay( 2.0f )
                    .setEase( LeanTweenType.linear )
                    .setOnUpdate( ( float value ) => {
                        _textMesh.transform.localPosition = new Vector3( defPosX - value, _textMesh.transform.localPosition.y, _textMesh.transform.localPosition.z );
                    } );
                LeanTween.value( this.gameObject, 0.0f, 1.0f, 1.0f )
                    .setDelay( 2.0f )
                    .setEase( LeanTweenType.linear )
                    .setOnUpdate( ( float value ) => {
                        // Over 1 s, after the same 2 s delay, the start gradation's X scale grows
                        // from 0 to 1 − 0.218 = 0.782.
                        _startTextGradation.transform.localScale = new Vector3( value * ( 1.0f - 0.218f ), _startTextGradation.transform.localScale.y, _startTextGradation.transform.localScale.z );
                    } );
            }
        }

        /// <summary>
        /// The tween has no update handler and acts as a timer: after duration the GameObject is
        /// destroyed, which triggers OnDestroy.
        /// </summary>
        public void Hide( float duration )
        {
            LeanTween.value( this.gameObject, 0.0f, 1.0f, duration )
                .setOnComplete( () => {
                    Destroy( this.gameObject );
                } );
        }
    }
}
