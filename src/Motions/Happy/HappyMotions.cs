/*
 * Builds and animates lyric text with LeanTween for three HpySubMotion variants (D, E, F), plus
 * per-line and per-character helpers that E and F create for every glyph. Each motion's
 * constructor reads and may rewrite the parent's IsBgBlack flag, so the colour of one motion
 * depends on the motion before it. StartAnimation creates text meshes from the lyric event, lays
 * them out against HpyUtil.ScreenSize() and starts the tweens, and Update moves or scales the
 * container every frame. Dispose cancels the character tweens, destroys the extra containers and
 * ends with base.Dispose(). HpyMotionCCharacter runs its own chain of tween callbacks: scale in,
 * overshoot, settle, then two moves.
 */
using System.Collections.Generic;
using UnityEngine;
using LyricSpeaker;
using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy {
/// <summary>
/// Drives one character through a fixed chain of tweens: pop in from scale 0, overshoot, settle to
/// 1, move to posTg1, then move to posTg2. Set posDef, posTg1 and posTg2 before calling Start,
/// because Start reads all three.
/// </summary>
internal class HpyMotionCCharacter
{
    private int _textId;
    private Happy _hpy;
    private bool _isShadow;

    private LyricTextMeshElement _mesh;

    /// <summary>
    /// Start position, first target and second target, visited in that order.
    /// </summary>
    private Vector3 _posDef;
    private Vector3 _posTg1;
    private Vector3 _posTg2;

    private HpyMotionDir _dir1;
    private HpyMotionDir _dir2;

    public HpyMotionCCharacter(int textId, int id, bool isShadow, LyricTextMeshElement mesh, Happy parent)
    {
        _textId = textId;
        _mesh = mesh;
        _isShadow = isShadow;
        _hpy = parent;
    }

    public LyricTextMeshElement mesh
    {
        get { return _mesh; }
    }
    public Vector3 posDef
    {
        get { return _posDef; }
        set { _posDef = value; }
    }
    public Vector3 posTg1
    {
        get { return _posTg1; }
        set { _posTg1 = value; }
    }
    public Vector3 posTg2
    {
        get { return _posTg2; }
        set { _posTg2 = value; }
    }

    public HpyMotionDir dir1
    {
        get { return _dir1; }
        set { _dir1 = value; }
    }
    public HpyMotionDir dir2
    {
        get { return _dir2; }
        set { _dir2 = value; }
    }
    public delegate void onCompleteDefPos();
    /// <summary>
    /// Combined with += in Start, so each call to Start adds one more subscriber, and every
    /// subscriber runs once the first move ends.
    /// </summary>
    private onCompleteDefPos _callback1;

    /// <summary>
    /// Base duration in seconds. Every tween length and delay in the chain is a fraction of it.
    /// </summary>
    private float _time;

    /// <summary>
    /// Cancels the tweens still on the glyph before dropping references, so a pending completion
    /// callback cannot run against a cleared mesh.
    /// </summary>
    public void Dispose()
    {
        if (_mesh != null)
        {
            LeanTween.cancel(_mesh.gameObject);
            _mesh = null;
        }
        _callback1 = null;
        _hpy = null;
    }

    /// <summary>
    /// Each tween's completion handler starts the next one, so the whole motion runs from this
    /// single call.
    /// </summary>
    public void Start(onCompleteDefPos callback1)
    {
        _callback1 += callback1;

        _mesh.transform.localPosition = _posDef;

        if (_isShadow)
        {
            _mesh.Alpha = 0;
        }

        // Example: if LineTime3(2f) is 5, _time is 1 s. The pop-in takes 0.3 s, the settle waits
        // 0.2 s and takes 0.3 s, and the first move waits 0.1 s and takes 0.6 s.
        _time = _hpy.LineTime3(2f) * 0.2f;

        // Shadow copies start later in proportion to their text index, so textId 10 waits 0.2 s.
        // Non-shadow characters start at once.
        float delay = _isShadow ? _textId * 0.02f : 0;
        float scl = 0f;

        _mesh.transform.localScale = new Vector3(scl, scl, 1f);
        float l;
        // The first scale target is 2.0 (overshoot) or 0.5 (undershoot), depending on
        // HpyUtil.Hit(2); _OnCompleteScaleIn1 always brings it back to 1.
        if (HpyUtil.Hit(2)) { l = 2.0f; } else { l = 0.5f; }
        LeanTween.scale(_mesh.gameObject, new Vector3(l, l, 1f), _time * 0.3f).setEase(LeanTweenType.easeInOutExpo).setDelay(delay).setOnComplete(_OnCompleteScaleIn1);
    }

    private void _OnCompleteScaleIn1()
    {
        LeanTween.scale(_mesh.gameObject, new Vector3(1f, 1f, 1f), _time * 0.3f).setEase(LeanTweenType.easeInOutExpo).setDelay(_time * 0.2f).setOnComplete(_OnCompleteScaleIn2);
    }

    private void _OnCompleteScaleIn2()
    {
        LeanTween.moveLocal(_mesh.gameObject, _posTg1, _time * 0.6f).setEase(LeanTweenType.easeInOutExpo).setDelay(_time * 0.1f).setOnComplete(_OnCompleteMove1);
        // A shadow stays invisible through the pop-in and only becomes faint once it starts
        // moving.
        if (_isShadow)
        {
            _mesh.Alpha = 0.09f;
        }
    }

    private void _OnCompleteMove1()
    {
        LeanTween.moveLocal(_mesh.gameObject, _posTg2, _time * 0.9f).setEase(LeanTweenType.easeInOutExpo).setDelay(_time * 0.1f).setOnComplete(_OnCompleteMove2);
        // Subscribers are told when the character reaches posTg1, while the move to posTg2 is
        // already under way.
        _callback1();
    }

    private void _OnCompleteMove2()
    {
    }
}

/// <summary>
/// Shows one lyric packed into a block that fills up to 75% of screen height, flies each glyph in
/// along z, and slowly zooms the whole block.
/// </summary>
internal class HpyMotionD : HpySubMotion
{
    private GameObject _backContainer;
    private bool _isBgBlack;
    private HpyShapeBox _bg;

    private float _scale = 1f;

    public HpyMotionD(Happy parent): base(parent)
    {
        _type = HpyMotionType.D;
        _CreateContainer(HpyOrigin.CENTER);

        // After an E motion this keeps the parent's background colour; after any other motion it
        // flips it. The choice is written back so the next motion reads it.
        if(_parent.nowMotionType == HpyMotionType.E) {
            _isBgBlack = _parent.IsBgBlack;
        } else {
            _isBgBlack = !_parent.IsBgBlack;
        }
        _parent.IsBgBlack = _isBgBlack;
    }

    /// <summary>
    /// Builds the text, fits it to the screen, starts the per-glyph tweens and adds a black
    /// backdrop when needed.
    /// </summary>
    public override void StartAnimation(LyricEventArgs ev)
    {
        LyricTextMesh mesh = CreateText(ev, LyricTextMeshOrigin.TopLeft, 100f);
        mesh.transform.SetParent(_container.transform);
        Rect r = new Rect(0, 0, mesh.Width, mesh.Height);

        int[][] groupInfo;

        float lineHeight;
        // Japanese text ("ja") gets 120 units of line spacing; every other language gets 108.
        if (_parent.lyricData.Language == "ja")
        {
            lineHeight = 120;
        }
        else
        {
            lineHeight = 108;
        }
        // When packing returns null, r keeps the mesh's own unscaled width and height.
        groupInfo = Layout.PackIntoRect(mesh, 2, HorizontalAlign.Center, lineHeight);
        if (groupInfo != null)
        {
            Vector3 s = Layout.JustifyAndResize(mesh, groupInfo, lineHeight);

            r.width = Mathf.Abs(s.x);
            var lastWord = mesh[mesh.ChildCount - 1];
            var lastPos = lastWord.transform.localPosition;
            // The block height runs from the top down to the bottom of the last word, including
            // that word's vertical scale.
            r.height = Mathf.Abs(lastPos.y) + lastWord.Height * lastWord.transform.localScale.y;
        }

        // Centres the mesh horizontally on its bounds. Because the origin is top-left, raising it
        // by half the height centres it vertically.
        mesh.transform.localPosition = new Vector3(-mesh.MeshBounds.center.x, r.height * 0.5f, 0f);
        // Fits the block to 75% of screen height, or to 90% of screen width if that is tighter.
        // Example on 1920x1080 with r = 1000x400: 810/400 = 2.025, but 2025 ≥ 1728, so the scale
        // becomes 1728/1000 = 1.728.
        _scale = HpyUtil.ScreenSize().y * 0.75f / r.height;
        if(r.width * _scale >= HpyUtil.ScreenSize().x * 0.9f) {
            _scale = HpyUtil.ScreenSize().x* 0.9f/ r.width;
        }
        _container.transform.localScale = new Vector3(_scale, _scale, 1f);

        _SetCharaAnimation(mesh);
        if (_isBgBlack)
        {
            _BgBlack(mesh);
        }
    }

    private void _SetCharaAnimation(LyricTextMesh text)
    {
        foreach(LyricTextMeshElement w in text) {
            foreach(LyricTextMeshElement c in w) {
                Vector3 p = c.transform.localPosition;

                // Each glyph draws its own random delay and exit time, so glyphs arrive and leave
                // out of step. Example: Duration 4 and LineTime 5 give a 1 s fly-in after 0–0.4 s,
                // and an exit starting at 3.5–4.0 s.
                float animeTime = _parent.nowLine.Duration * 0.5f;
                float delay = Random.Range(0f, _parent.nowLine.Duration * 0.1f);
                float end = _parent.LineTime() * 0.7f + Random.Range(0f, _parent.LineTime() * 0.1f);
                if (_isBgBlack)
                {
                    // On a black background, glyphs start offset by the camera's far clip distance
                    // in +z, fly to their resting z, and later leave by the same distance in −z.
                    c.transform.localPosition = new Vector3(p.x, p.y, p.z + _parent.Camera.farClipPlane);

                    LeanTween.moveLocalZ(c.gameObject, p.z, animeTime * 0.5f).setEase(LeanTweenType.easeInOutExpo).setDelay(delay);
                    LeanTween.moveLocalZ(c.gameObject, p.z - _parent.Camera.farClipPlane, animeTime).setEase(LeanTweenType.easeInOutExpo).setDelay(end);
                }
                else
                {
                    // On a light background, glyphs come in from the −z side and stay in place; no
                    // exit tween is set.
                    c.transform.localPosition = new Vector3(p.x, p.y, p.z - _parent.Camera.farClipPlane);

                    LeanTween.moveLocalZ(c.gameObject, p.z, animeTime * 0.5f).setEase(LeanTweenType.easeOutExpo).setDelay(delay);
                }
            }
        }
    }

    /// <summary>
    /// Puts a full-screen black box in a container under the parent's back object, and turns the
    /// text white so it stays readable.
    /// </summary>
    private void _BgBlack(LyricTextMesh text)
    {
        _backContainer = _CreateGameObject(_parent.backObjID);

        _bg = new HpyShapeBox(new Rect(0, 0, HpyUtil.ScreenSize().x, HpyUtil.ScreenSize().y),
            _backContainer, HpyShapeColorType.BLACK, HpyOrigin.CENTER);

        HpyUtil.SetColor(text, Color.white);
    }

    /// <summary>
    /// Scale grows by 0.08 per second on black and shrinks by the same rate otherwise. Using
    /// deltaTime keeps this independent of frame rate; for example, 1.5 becomes 1.66 or 1.34 after
    /// 2 s.
    /// </summary>
    public override void Update()
    {
        float s = 0.08f * Time.deltaTime;
        if(_isBgBlack == false)
        {
            s *= -1f;
        }
        _scale += s;
        _container.transform.localScale = new Vector3(_scale, _scale, 1f);
    }

    /// <summary>
    /// Scales the element uniformly so its width equals width, and returns a rect with the scaled
    /// height.
    /// </summary>
    public Rect _ResizeMesh(LyricTextMeshElement mesh, float width)
    {
        float s = width / mesh.Width;
        mesh.transform.localScale = new Vector3(s, s, 1f);
        return new Rect(0, 0, width, mesh.Height * s);
    }

    /// <summary>
    /// Returns the narrowest top-level element width, capped at 80% of screen width. With no
    /// elements, the 9999 start value means the cap is returned.
    /// </summary>
    public float _WordWidth(LyricTextMesh text)
    {
        float min = 9999;
        foreach(LyricTextMeshElement c in text) {
            if(c.Width < min) {
                min = c.Width;
            }
        }

        return Mathf.Min(min, HpyUtil.ScreenSize().x * 0.8f);
    }

    /// <summary>
    /// The backdrop box and its container exist only when _BgBlack ran, hence the null checks.
    /// </summary>
    public override void Dispose()
    {
        if(_bg != null)
        {
            _bg.Dispose();
            _bg = null;
        }
        if(_backContainer != null)
        {
            Object.Destroy(_backContainer);
            _backContainer = null;
        }

        base.Dispose();
    }
}

/// <summary>
/// Fills a tilted screen with a staircase of rows, each pairing the current lyric with the next
/// one. Lines of the current lyric roll in on the first StartAnimation; lines of the next lyric
/// roll in on the second, which also sweeps in closing bars.
/// </summary>
internal class HpyMotionE : HpySubMotion
{
    private List<HpyMotionELine> _lines;
    private GameObject _backContainer;
    private GameObject _frontContainer;

    private GameObject _moveContainer;
    private GameObject _moveContainer2;

    private bool _isBlack;

    public HpyMotionE(Happy parent): base(parent)
    {
        _type = HpyMotionType.E;
        _CreateContainer(HpyOrigin.CENTER);

        _lines = new List<HpyMotionELine>();

        // _isBlack is the opposite of the parent's flag. Writing !_isBlack back leaves the flag at
        // its previous value.
        _isBlack = !_parent.IsBgBlack;
        _parent.IsBgBlack = !_isBlack;

        // Two nested containers let two separate LeanTween y-moves add together on the same rows.
        _moveContainer2 = _CreateGameObject(_parent.ID, _container);
        _moveContainer = _CreateGameObject(_parent.ID, _moveContainer2);
    }

    /// <summary>
    /// Expects exactly two calls, one per lyric element. The first builds everything and the second
    /// reveals the rest and closes the motion.
    /// </summary>
    public override void StartAnimation(LyricEventArgs ev)
	{
        _num++;
        if (_num == 1)
        {
            _container.transform.localEulerAngles = new Vector3(0f, 0f, 0f);

            // These two meshes are only used to measure heights, and are destroyed further down.
            LyricTextMesh text1 = LyricTextMesh.Create(ev.Element, _parent.atlas, 100f, LyricTextMeshOrigin.Center, _parent.tracking);
            LyricTextMesh text2 = LyricTextMesh.Create(ev.Element.Next, _parent.atlas, 100f, LyricTextMeshOrigin.Center, _parent.tracking);
            float width = HpyUtil.ScreenSize().x* 0.8f;
            HpyUtil.ResizeLyricMeshFromWidth(text1, width);
            HpyUtil.ResizeLyricMeshFromWidth(text2, width);
            float h1 = HpyUtil.TextSize(text1).height;
            float h2 = HpyUtil.TextSize(text2).height;

            Vector2 margin = new Vector2(0, HpyUtil.ScreenSize().y * 0.05f);
            // dg is the height of one row pair. Example: screen height 1080, h1 = h2 = 150 and
            // margin 54 give dg = 408 and num = floor(3240/408) = 7 rows, enough to cover three
            // screen heights.
            float dg = h1 + margin.y + h2 + margin.y;
            int num = Mathf.FloorToInt(HpyUtil.ScreenSize().y * 3.0f / dg);
            float left = 0;
            for (int l=0, ll = num; l < ll; l++) {
                GameObject moveline = _CreateGameObject(_parent.ID, _moveContainer);
                // Each row moves down by dg and right by 15% of the text width, forming a
                // staircase.
                moveline.transform.localPosition = new Vector3(left, -l * dg, 0f);
                left += width * 0.15f;
                
                LyricTextMesh mesh = LyricTextMesh.Create(ev.Element, _parent.atlas, 100f, LyricTextMeshOrigin.Center, _parent.tracking);
                HpyUtil.ResizeLyricMeshFromWidth(mesh, width);
                mesh.gameObject.layer = moveline.layer;
                mesh.transform.SetParent(moveline.transform);
                mesh.transform.localPosition = new Vector3(0f, 0f, 0f);
                HpyMotionELine line1 = new HpyMotionELine(l, mesh, _moveContainer, _parent);

                LyricTextMesh mesh2 = LyricTextMesh.Create(ev.Element.Next, _parent.atlas, 100f, LyricTextMeshOrigin.Center, _parent.tracking);
                HpyUtil.ResizeLyricMeshFromWidth(mesh2, width);
                mesh2.gameObject.layer = moveline.layer;
                mesh2.transform.SetParent(moveline.transform);
                // The next lyric sits directly under the current one, separated by the vertical
                // margin.
                mesh2.transform.localPosition = new Vector3(0f, -h1 - margin.y, 0f);
                HpyMotionELine line2 = new HpyMotionELine(l, mesh2, _moveContainer, _parent);

                // The first three rows are turned upside down, then shifted right by a full width
                // and down by dg minus one margin.
                if (l < 3)
                {
                    moveline.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
                    moveline.transform.localPosition = new Vector3(moveline.transform.localPosition.x + width, moveline.transform.localPosition.y - dg + margin.y, moveline.transform.localPosition.z);
                }

                // Lines are added in pairs, so even indices hold the current lyric and odd indices
                // hold the next; _showLine depends on this order.
                _lines.Add(line1);
                _lines.Add(line2);
            }
            if (_isBlack)
            {
                _BgBlack();
            }
            
            _showLine();
			{
                Object.Destroy(text1.gameObject);
                Object.Destroy(text2.gameObject);
            }

            // After the loop, left equals num × 0.15 × width, so this offset roughly centres the
            // staircase's horizontal span. The rows start 75% of a screen height up.
            _moveContainer.transform.localPosition = new Vector3(-(left + width) * 0.5f, HpyUtil.ScreenSize().y * 0.75f, 0f);
            _container.transform.localEulerAngles = new Vector3(0f, 0f, 15f);
            // This needs ev.Element.Next.Next. The outer container drifts linearly for the time
            // from this element's start to that element's start, plus 2 s.
            LeanTween.moveLocalY(_moveContainer2, HpyUtil.ScreenSize().y * 0.5f, ev.Element.Next.Next.Start - ev.Element.Start + 2f);
            // The inner container rises another half screen during the next element's duration,
            // starting at 95% of LineTime, so both moves add together.
            LeanTween.moveLocalY(_moveContainer, _moveContainer.transform.localPosition.y + HpyUtil.ScreenSize().y * 0.5f, (ev.Element.Next.End - ev.Element.Next.Start) * 1.0f).setEase(LeanTweenType.easeInOutExpo).setDelay(_parent.LineTime() * 0.95f);
        }
        else if (_num == 2)
        {
            // The second lyric event reveals the odd (next-lyric) lines and starts the closing
            // bars.
            _showLine(2);            
            _EndAnimation();
        }
    }

    /// <summary>
    /// key 1 starts even-index lines and key 2 starts odd-index lines; any other key starts none.
    /// </summary>
    private void _showLine(int key = 1)
    {
        for(int i = 0, ii = _lines.Count; i < ii; i++)
        {
            if((i % 2 == 0 && key == 1) || (i % 2 != 0 && key== 2))
            {
                _lines[i].Start();
            }
        }
    }

    /// <summary>
    /// The box is not kept in a field; destroying _backContainer in Dispose removes it.
    /// </summary>
    private void _BgBlack()
    {
        _backContainer = _CreateGameObject(_parent.backObjID);

        HpyShapeBox bg = new HpyShapeBox(new Rect(0, 0,
            HpyUtil.ScreenSize().x, HpyUtil.ScreenSize().y),
            _backContainer, HpyShapeColorType.BLACK, HpyOrigin.CENTER);

        foreach(HpyMotionELine line in _lines)
        {
            HpyUtil.SetColor(line.mesh, Color.white);
        }
    }

	/// <summary>
	/// Sweeps six bars across a 1.5× screen rect in three rows. In each row, one bar comes from the
	/// left and one from the right.
	/// </summary>
	private void _EndAnimation()
    {
        _frontContainer = _CreateGameObject(_parent.frontObjID);
        Rect r = new Rect(0, 0, HpyUtil.ScreenSize().x * 1.5f, HpyUtil.ScreenSize().y * 1.5f);
        Vector3 basePos = new Vector3(0f, r.height * 0.5f, 0f);
        int num = 6;
        // Bars start at 80% of LineTime3(2). Each bar's slide lasts that value's 20%, capped at
        // 0.5 s, and bars are staggered by index.
        float startTime = _parent.LineTime3(2) * 0.8f;
        HpyMotionTime time = new HpyMotionTime(Mathf.Min(_parent.LineTime3(2) * 0.2f, 0.5f), 0.5f, num);
        for (int i=0;i< num; i++) {
            // num / 2 is integer division, so each bar is one third of r.height tall; the last
            // argument is 1 for odd bars and 0.4 for even bars.
            HpyShapeBox box = new HpyShapeBox(new Rect(0, 0, r.width, r.height / (num / 2)),
                _frontContainer, _isBlack ? HpyShapeColorType.BLACK : HpyShapeColorType.WHITE,
                HpyOrigin.CENTER, i % 2 != 0 ? 1f : 0.4f);
            // Example with screen height 1080: bars are 540 tall, with row centres at 540, 0 and
            // −540. Even bars start one rect width to the left, odd bars to the right, and all
            // slide to x = 0.
            box.transform.localPosition = new Vector3(
                i % 2 != 0 ? r.width : -r.width,
               basePos.y - box.height * Mathf.FloorToInt(i / 2) - box.height * 0.5f, 0f);
            LeanTween.moveLocalX(box.gameObject, 0f, time.anm).setDelay(startTime + i * time.delay).setEase(LeanTweenType.easeOutExpo);
        }


        // Copies the 15° tilt so the bars line up with the tilted rows.
        _frontContainer.transform.localEulerAngles = _container.transform.localEulerAngles;
    }

    /// <summary>
    /// Lines are disposed first so their character tweens are cancelled before the containers
    /// holding those meshes are destroyed.
    /// </summary>
    public override void Dispose()
    {
        if(_lines != null)
        {
            foreach(HpyMotionELine line in _lines)
            {
                line.Dispose();
            }
            _lines = null;
        }
        if (_moveContainer != null)
        {
            Object.Destroy(_moveContainer);
            _moveContainer = null;
        }
        if (_moveContainer2 != null)
        {
            Object.Destroy(_moveContainer2);
            _moveContainer2 = null;
        }
        if (_backContainer != null)
        {
            Object.Destroy(_backContainer);
            _backContainer = null;
        }
        if(_frontContainer != null)
        {
            Object.Destroy(_frontContainer);
            _frontContainer = null;
        }
        base.Dispose();
    }
}
/// <summary>
/// One row of text whose characters roll in on arcs when Start is called.
/// </summary>
internal class HpyMotionELine
{
    private Happy _hpy;

    private int _id;

    private LyricTextMesh _mesh;

    private List<HpyMotionECharacter> _parts;

    public HpyMotionELine(int id, LyricTextMesh mesh, GameObject parent, Happy hpy = null)
    {
        _id = id;
        _mesh = mesh;

        _hpy = hpy;

        // The line stays invisible until Start makes it visible.
        _mesh.Alpha = 0;
    }
    public LyricTextMesh mesh
    {
        get { return _mesh; }
    }
    public void Dispose()
    {
        if(_parts != null)
        {
            foreach(HpyMotionECharacter c in _parts)
            {
                c.Dispose();
            }
            _parts = null;
        }
        _mesh = null;
        _hpy = null;
    }
    /// <summary>
    /// Shares one arc reference point (from _FirstPos) and the total character count with every
    /// character, so the arc sizes and stagger follow reading order.
    /// </summary>
    public void Start()
    {
        _mesh.Alpha = 1;

        Vector2 centerBase = _FirstPos();

        _parts = new List<HpyMotionECharacter>();

        int charaNum = HpyUtil.CharaNum(_mesh);
        foreach(LyricTextMeshElement p in _mesh) {
            foreach(LyricTextMeshElement c in p) {

                HpyMotionECharacter e = new HpyMotionECharacter(_id, _parts.Count, c, centerBase, _hpy, charaNum);
                e.Start();
                _parts.Add(e);
            }
        }
    }

    /// <summary>
    /// Returns the first character's world position scaled by 1.1, or (0,0) when the mesh has no
    /// characters.
    /// </summary>
    private Vector2 _FirstPos()
    {
        foreach(LyricTextMeshElement p in _mesh) { 
            foreach(LyricTextMeshElement c in p) {
                float r = 1.1f;
                return new Vector2(c.transform.position.x * r, c.transform.position.y * r);
            }
        }

        return new Vector2();
    }
}
/// <summary>
/// Rolls one glyph along an upper half circle into its laid-out position while spinning it upright.
/// </summary>
internal class HpyMotionECharacter
{
    private Happy _hpy;

    private int _charaId;
    private LyricTextMeshElement _mesh;
    private Vector2 _centerBase;
    private Vector2 _center;

    private float _radius;

    private int _total;

    public HpyMotionECharacter(int lineId, int charaId, LyricTextMeshElement mesh, Vector2 centerBase, Happy hpy
        , int total)
    {
        _charaId = charaId;
        _mesh = mesh;
        _centerBase = centerBase;
        _hpy = hpy;
        _total = total;
    }
    public LyricTextMeshElement mesh
    {
        get { return _mesh; }
    }
    public void Dispose()
    {
        if(_mesh != null)
        {
            LeanTween.cancel(_mesh.gameObject);
            _mesh = null;
        }
        _hpy = null;
    }

    /// <summary>
    /// The radius is the world-space distance to the line's reference point, and the centre lies
    /// one radius to the left of the glyph's local position.
    /// </summary>
    public void Start()
    {
        float dx = _centerBase.x - _mesh.transform.position.x;
        float dy = _centerBase.y - _mesh.transform.position.y;

        _radius = Mathf.Sqrt(dx * dx + dy * dy);
        // At 90° _SetPos gives exactly the original local position. At −90° it gives a point two
        // radii to the left, and at 0° a point one radius above the centre, so the path is an
        // upper half circle.
        _center = new Vector2(_mesh.transform.localPosition.x - _radius, _mesh.transform.localPosition.y);
        float endDeg = 90;
        float startDeg = endDeg - 180;

        HpyMotionTime time = new HpyMotionTime(_hpy.LineTime3(2f) * 0.4f, 0.5f, _total);

        _mesh.Alpha = 0;

        _SetPos(startDeg, 0);

        // x of the tweened value carries the arc angle and y carries the z rotation (180° to 0°).
        // The glyph stays hidden until its staggered delay ends.
        LeanTween.value(_mesh.gameObject, new Vector2(startDeg, 180), new Vector2(endDeg, 0), time.anm).setOnStart(()=> { _mesh.Alpha = 1;
        }).setEase(LeanTweenType.easeInOutCubic).setDelay(_charaId * time.delay).setOnUpdateVector2(_OnUpdate1);

    }

    private void _OnUpdate1(Vector2 value)
    {
        _SetPos(value.x, value.y);
    }

    /// <summary>
    /// Angle 0 points up from _center: sine drives x and cosine drives y.
    /// </summary>
    private void _SetPos(float degPos = 0, float defRot = 0)
    {
        float Rad = degPos * Mathf.Deg2Rad; // ラジアンに変換

        _p.x = _center.x + Mathf.Sin(Rad) * _radius;
        _p.y = _center.y + Mathf.Cos(Rad) * _radius;
        _mesh.transform.localPosition = _p;
        _mesh.transform.localRotation = Quaternion.Euler(0, 0, defRot);
    }
    /// <summary>
    /// Scratch vector. Its z is never set, so every glyph placed by _SetPos ends up at local z 0.
    /// </summary>
    private Vector3 _p = new Vector3();
}

/// <summary>
/// Repeats one lyric as a column of staggered rows in shades of grey, and scrolls the column
/// sideways every frame.
/// </summary>
internal class HpyMotionF : HpySubMotion
{
    private List<HpyMotionFLine> _lines;

    private float _speed = 0.5f;

    public HpyMotionF(Happy parent) : base(parent)
    {
        _type = HpyMotionType.F;

        _CreateContainer(HpyOrigin.CENTER);

        _lines = new List<HpyMotionFLine>();
    }

    /// <summary>
    /// Forces a light background, measures one row to choose how many rows fit, then builds the
    /// rows and places the container where the scroll begins.
    /// </summary>
    public override void StartAnimation(LyricEventArgs ev)
    {
        _parent.IsBgBlack = false;

        Vector2 margin = new Vector2(0, HpyUtil.ScreenSize().y * 0.05f);
        float width = HpyUtil.ScreenSize().x * 0.6f;
        LyricTextMesh mesh = CreateTextFromWidth(ev, width, LyricTextMeshOrigin.Center);
        // One row more than fits vertically. Example: screen height 1080 and a mesh 100 tall with
        // a 54 margin give floor(1080/154) + 1 = 8.
        int num = Mathf.FloorToInt(HpyUtil.ScreenSize().y / (mesh.Height + margin.y)) + 1;
        // Object.Destroy takes effect at the end of the frame, so the count below can still read
        // this mesh.
        Object.Destroy(mesh.gameObject);

        int textNum = HpyUtil.CharaNum(mesh);

        // Example: 30 characters over 12 rows is 360, which exceeds 300, so only one row is built.
        if (textNum * num > 300) // 文字数がありすぎたら
        {
            num = 1;
        }

        int type = HpyUtil.Rand(0, 2);
        // Each row's start delay is its shuffled id times the stagger, so rows appear in random
        // order.
        int[] ids = HpyUtil.RandomIDList(num);
        HpyMotionTime time = new HpyMotionTime(Mathf.Min(_parent.LineTime() * 0.5f, 2f), 0.5f, num);
        for (int i = 0; i < num; i++)
        {
            LyricTextMesh text = CreateTextFromWidth(ev, width, LyricTextMeshOrigin.Center);
            HpyMotionFLine line = new HpyMotionFLine(i, text, _container, _parent, num, margin, type);
            line.Start(ids[i] * time.delay);
            _lines.Add(line);
        }


        // Type 2 always scrolls left; type 1 scrolls left only when HpyUtil.Hit(2) is true; type 0
        // scrolls right.
        if (type == 1 && HpyUtil.Hit(2))
        {
            _speed *= -1f;
        }
        if(type == 2)
        {
            _speed *= -1f;
        }

        float defWidth = _lines[0].mesh.MeshBounds.size.x;
        float add = 0f;
        if (type == 0 || type == 2)
        {
            add = HpyUtil.ScreenSize().x * 0.1f;
        }
        // For leftward scrolling, the container starts at half screen width minus the first row's
        // bounds width plus add. Otherwise it starts add units past the left edge.
        if (_speed < 0)
        {
            _container.transform.localPosition = new Vector3(HpyUtil.ScreenSize().x * 0.5f - defWidth + add, HpyUtil.ScreenSize().y * 0.5f, 0f);
        }
        else
        {
            _container.transform.localPosition = new Vector3(-HpyUtil.ScreenSize().x * 0.5f - add, HpyUtil.ScreenSize().y * 0.5f, 0f);
        }
    }

    /// <summary>
    /// Moves a fixed 0.5 units per frame along the container's own x axis (Translate defaults to
    /// local space), in the direction chosen in StartAnimation.
    /// </summary>
    public override void Update()
    {
        _container.transform.Translate(_speed, 0, 0);
    }

    public override void Dispose()
    {
        if (_lines != null)
        {
            foreach (HpyMotionFLine line in _lines)
            {
                line.Dispose();
            }
            _lines = null;
        }

        base.Dispose();
    }
}

/// <summary>
/// One row of the F column: places itself by row index and type, colours itself by position, and
/// starts its character tweens.
/// </summary>
internal class HpyMotionFLine
{
    private int _id;
    private int _lineNum;
    private int _type;
    private Happy _hpy;

    private LyricTextMesh _mesh;
    private GameObject _parent;

    private List<HpyMotionFCharacter> _parts;

    private Vector2 _margin;

    public HpyMotionFLine(int id, LyricTextMesh mesh, GameObject parent, Happy hpy, int lineNum, Vector2 margin, int type)
    {
        _id = id;
        _mesh = mesh;
        _parent = parent;
        _hpy = hpy;
        _lineNum = lineNum;
        _margin = margin;
        _type = type;
    }

    public LyricTextMesh mesh
    {
        get { return _mesh; }
    }

    public void Dispose()
    {
        if(_parts != null)
        {
            foreach(HpyMotionFCharacter c in _parts)
            {
                c.Dispose();
            }
            _parts = null;
        }
        _parent = null;
        _mesh = null;
        _hpy = null;
    }
    /// <summary>
    /// The delay is the row's start offset. Characters of one word share a start time, and each
    /// following word starts one stagger later.
    /// </summary>
    public void Start(float delay = 0)
    {
        _mesh.transform.SetParent(_parent.transform);

        float width = 0;
        // Type 0 shifts each row right by 0.8 of the first character's width per row index, type 2
        // shifts it left, and type 1 keeps rows aligned.
        switch (_type)
        {
            case 0:
                width = _GetFirstCharaWidth() * 0.8f * _id;
                break;
            case 1:
                width = 0;
                break;
            case 2:
                width = -_GetFirstCharaWidth() * 0.8f * _id;
                break;
        }
        _mesh.transform.localPosition = new Vector3(width, -(_mesh.Height + _margin.y) * _id, 0);
        _MeshColor();
        _parts = new List<HpyMotionFCharacter>();

        int wordId = 0;
        // Stagger is computed over word count, not character count. Animations last at least 0.7
        // s.
        HpyMotionTime time = new HpyMotionTime(Mathf.Min(_hpy.LineTime() * 0.5f, 2f), 0.5f, HpyUtil.WordNum(_mesh));
        foreach (LyricTextMeshElement w in _mesh) {
            int charaId = 0;
            foreach (LyricTextMeshElement c in w) {
                HpyMotionFCharacter f = new HpyMotionFCharacter(charaId, c, _hpy);
                f.Start(Mathf.Max(time.anm, 0.7f), delay + wordId * time.delay);
                _parts.Add(f);
                charaId++;
            }
            wordId++;
        }
    }
    /// <summary>
    /// Sets a grey level from the row's position in the column, as (val, val, val).
    /// </summary>
    private void _MeshColor()
    {
        float deg = HpyUtil.Map(_id, 0, 180, 0, _lineNum - 1) * Mathf.Deg2Rad;
        float val = HpyUtil.Map(Mathf.Sin(deg), 0.9f, 0f, 0f, 1f);

        // Any level above 0.1 is raised by 0.5 and capped at 0.9, so 0.3 becomes 0.8 and 0.6
        // becomes 0.9.
        if (val > 0.1f)
        {
            val = Mathf.Min(0.9f, val + 0.5f);
        }
        // The middle row, index floor(lineNum × 0.5) (row 2 of 5), is always black.
        if (_id == Mathf.FloorToInt(_lineNum * 0.5f))
        {
            val = 0f;
        }
        Color c = new Color(val, val, val);
        HpyUtil.SetColor(_mesh, c);
    }

    /// <summary>
    /// Width of the first character, or 0 when the mesh has none, which leaves the staircase offset
    /// at 0.
    /// </summary>
    private float _GetFirstCharaWidth()
    {
        foreach(LyricTextMeshElement p in _mesh) {
            foreach(LyricTextMeshElement c in p) {
                return c.Width;
            }
        }
        return 0;
    }
}
}
