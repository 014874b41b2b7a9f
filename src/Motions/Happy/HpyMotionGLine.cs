/*
 * Animates one text line of motion G. Start parents the text under its own container and slides
 * each character in from the right. It runs two white parallelogram masks: one uncovers the text
 * and one sweeps in later to cover it. A second container on the front layer holds two slanted
 * gradient boxes, and Update must run each frame after Start to pin each box to an edge of its
 * mask. The text container stays hidden until the first mask starts moving and is hidden again
 * once the second mask has covered it.
 */
using System.Collections.Generic;

using UnityEngine;

using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
    class HpyMotionGLine
    {
        private int _id;
        private Happy _hpy;
        private LyricTextMesh _mesh;
        private int _total;
        private GameObject _parent;
        private GameObject _container;
        private HpyParallelogram _maskShape1, _maskShape2;
        private HpyShape _shape1, _shape2;
        private List<HpyShape> _shapes;
        /// <summary>
        /// All masks sit at this local z inside the container.
        /// </summary>
        private float _shapeZ = -10f;
        private GameObject _frontContainer;
        /// <summary>
        /// Length of each mask sweep; it is also used to stagger the lines by id.
        /// </summary>
        private float _time;
        private float _delay;

        public HpyMotionGLine(int id, LyricTextMesh mesh, GameObject parent, Happy hpy, int total)
        {
            this._id = id;
            this._mesh = mesh;
            this._parent = parent;
            this._hpy = hpy;
            this._total = total;
            this._shapes = new List<HpyShape>();
        }

        public LyricTextMesh mesh
        {
            get
            { return this._mesh; }
        }

        public float width
        {
            get
            {
                // Measured anew from the current text mesh on every read.
                return HpyUtil.TextSize(this._mesh).width;
            }
        }

        public float height
        {
            get
            {
                return HpyUtil.TextSize(this._mesh).height;
            }
        }

        public bool isLast
        {
            get
            {
                // Only the last id (total - 1) counts as last.
                return this._id == (this._total - 1);
            }
        }

        public void Dispose()
        {
            if (this._shapes != null)
            {
                foreach (var shape in this._shapes)
                {
                    shape.Dispose();
                }
                this._shapes = null;
            }

            if (this._container != null)
            {
                // The text mesh is a child of this container, so destroying the container also
                // removes the text. Unity defers the destroy to the end of the frame, so the
                // character objects are still reachable for the tween cancels below.
                Object.Destroy(this._container);
                this._container = null;
            }

            if (this._frontContainer != null)
            {
                Object.Destroy(this._frontContainer);
                this._frontContainer = null;
            }

            if (this._mesh != null)
            {
                foreach (var phrase in this._mesh)
                {
                    foreach (var chara in phrase)
                    {
                        LeanTween.cancel(chara.gameObject);
                    }
                }
                this._mesh = null;
            }

            this._maskShape1 = null;
            this._maskShape2 = null;
            this._shape1 = null;
            this._shape2 = null;
            this._parent = null;
            this._hpy = null;
        }

        public void Start()
        {
            this._container = new GameObject("G_container");
            this._container.layer = this._parent.layer;
            this._container.transform.SetParent(this._parent.transform);
            this._container.AddComponent<HpyAutoDispose>();
            // Non-last lines start 30–50% of their own width to the right, and the last line sits
            // at 7.5% of the screen width. Vertically the line is placed at random within 40% of
            // the screen height from the centre, kept one text height inside that band.
            this._container.transform.localPosition = new Vector3((this._id != (this._total - 1)) ? this.width * Random.Range(0.3f, 0.5f) : HpyUtil.ScreenSize().x * 0.15f * 0.5f, Random.Range(-HpyUtil.ScreenSize().y * 0.4f + this.height, HpyUtil.ScreenSize().y * 0.4f - this.height), 0f);

            this._mesh.transform.SetParent(this._container.transform);
            // Shifts the text so its left edge is at -0.47 of its width and it is vertically
            // centred; the text was created with a top-left origin.
            this._mesh.transform.localPosition = new Vector3(-this.width * 0.47f, this.height * 0.5f);

            var count = HpyUtil.CharaNum(this._mesh);
            var offsetRange = HpyUtil.ScreenSize().x * 0.05f;
            var j = 0;
            foreach (var phrase in this._mesh)
            {
                foreach (var chara in phrase)
                {
                    var pos = chara.transform.localPosition;
                    // Each character is pushed right by an amount that HpyUtil.Map derives from
                    // its index j and the character count. It then tweens back to its laid-out x
                    // over LineTime3(2).
                    chara.transform.localPosition = new Vector3(pos.x + HpyUtil.Map(j, 0, offsetRange, (count - 1) * 0.5f, count - 1), pos.y, pos.z);
                    LeanTween.moveLocalX(chara.gameObject, pos.x, this._hpy.LineTime3(2));
                    j++;
                }
            }

            // Both masks are two screen widths wide and three text heights tall, so they cover the
            // whole line.
            this._maskShape1 = new HpyParallelogram(new Rect(0f, 0f, HpyUtil.ScreenSize().x * 2f, this.height * 3f), 25f, this._parent, HpyShapeColorType.WHITE, HpyOrigin.CENTER, 1f);
            this._maskShape1.gameObject.layer = this._parent.layer;
            this._maskShape1.transform.SetParent(this._container.transform);
            this._maskShape1.transform.localPosition = new Vector3(0f, 0f, this._shapeZ);
            this._shapes.Add(this._maskShape1);

            this._maskShape2 = new HpyParallelogram(new Rect(0f, 0f, HpyUtil.ScreenSize().x * 2f, this.height * 3f), 25f, this._parent, HpyShapeColorType.WHITE, HpyOrigin.CENTER, 1f);
            this._maskShape2.gameObject.layer = this._parent.layer;
            this._maskShape2.transform.SetParent(this._container.transform);
            this._maskShape2.transform.localPosition = new Vector3(0f, 0f, this._shapeZ);
            this._shapes.Add(this._maskShape2);

            this._SetFrontShape();

            this._time = Mathf.Min(0.75f, this._hpy.LineTime3(2) * 0.4f);
            this._delay = this._id * this._time;
            // Six screen widths, far enough that a mask moved there is off screen.
            var width = HpyUtil.ScreenSize().x * 6f;

            // Kept hidden through the delay; the onStart callback shows both containers when the
            // uncovering sweep begins.
            this._container.SetActive(false);
            LeanTween.moveLocalX(this._maskShape1.gameObject, -width, this._time).setEase(LeanTweenType.easeInOutExpo).setDelay(this._delay).setOnStart(() =>
            {
                this._container.SetActive(true);
                this._frontContainer.SetActive(true);
            });

            // Non-last lines run the covering sweep at the same time as the uncovering one, so
            // they are seen only while the masks cross. The last line waits longer: with
            // LineTime3(2) = 3, time 0.75 and id 1, it waits until 0.75 + 2.7 - 1.5 = 1.95 s.
            var delayBlack = (!this.isLast) ? this._delay : this._delay + this._hpy.LineTime3(2) * 0.9f - this._time * 2;
            this._maskShape2.transform.localPosition = new Vector3(width, 0f, this._shapeZ);
            LeanTween.moveLocalX(this._maskShape2.gameObject, 0f, this._time).setEase(LeanTweenType.easeInOutExpo).setDelay(delayBlack).setOnComplete(() =>
            {
                // Once the text is covered, it is hidden and the covering mask carries on one
                // screen width to the left.
                this._container.SetActive(false);
                LeanTween.moveLocalX(this._maskShape2.gameObject, -HpyUtil.ScreenSize().x, this._time).setEase(LeanTweenType.easeInOutExpo);
            });

            var otherTime = this._hpy.LineTime3(2) + 1.5f;
            // Both containers drift left by 5% of the screen width over the line time plus 1.5 s.
            LeanTween.moveLocalX(this._frontContainer, this._frontContainer.transform.localPosition.x - offsetRange, otherTime);
            LeanTween.moveLocalX(this._container, this._container.transform.localPosition.x - offsetRange, otherTime);

        }

        private void _SetFrontShape()
        {
            //手前の図形
            this._frontContainer = new GameObject("G_frontContainer");
            this._frontContainer.transform.SetParent(this._parent.transform);
            // The front container uses the front layer of Happy rather than the parent's layer.
            this._frontContainer.layer = this._hpy.frontObjID;
            this._frontContainer.AddComponent<HpyAutoDispose>();
            this._frontContainer.SetActive(false);

            // The boxes are two screen heights tall, with random widths of 15–50% and 15–40% of
            // the screen, and are tilted -25 degrees.
            this._shape1 = new HpyShapeBox(new Rect(0, 0, HpyUtil.ScreenSize().x * Random.Range(0.15f, 0.5f), HpyUtil.ScreenSize().y * 2f), this._frontContainer, HpyShapeColorType.GRD_TOP_BOTTOM, HpyOrigin.CENTER, 1, 0.5f);
            this._shapes.Add(this._shape1);
            this._shape1.transform.rotation = Quaternion.Euler(0f, 0f, -25f);

            this._shape2 = new HpyShapeBox(new Rect(0, 0, HpyUtil.ScreenSize().x * Random.Range(0.15f, 0.4f), HpyUtil.ScreenSize().y * 2f), this._frontContainer, HpyShapeColorType.GRD_TOP_BOTTOM, HpyOrigin.CENTER, 1, 0.5f);
            this._shapes.Add(this._shape2);
            this._shape2.transform.rotation = Quaternion.Euler(0f, 0f, -25f);
        }

        public void Update()
        {
            // Before Start and after Dispose, _shape1 is null and nothing is moved.
            if (this._shape1 != null)
            {
                // Uses the mask's world x plus or minus half its width. Box 1 follows the right
                // edge of the uncovering mask and box 2 the left edge of the covering one, both at
                // world y 0.
                this._shape1.transform.position = new Vector3(this._maskShape1.transform.position.x + this._maskShape1.width * 0.5f, 0f, 0f);
                this._shape2.transform.position = new Vector3(this._maskShape2.transform.position.x - this._maskShape2.width * 0.5f, 0f, 0f);
            }
        }

    }
}
