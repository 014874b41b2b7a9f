/*
 * Runs a lyric layer that plays a sequence of animated motions, one or two lyric lines each. Init
 * cleans the lyric data, builds a Sequencer and starts loading a font atlas in the background.
 * Only after the atlas arrives are the sequencer events connected and an Interlude motion created,
 * and Update does nothing before then. At each line start, once the current motion has used up its
 * lines, a new motion type is chosen from the line's timing and child count. The new motion is
 * created as a child object, and the old one is told to clean up using the new motion's timing
 * info. A last line, or a gap of more than 2 s after a line, hands control back to an Interlude,
 * which is the only motion that receives beats.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using LyricSpeaker.Rendering;

namespace LyricSpeaker.Motions.Spark
{

    public class Spark : LyricLayer 
    {

        private LyricData   _data;
        private Sequencer   _sequencer;
        private SDFFontSubsetAtlas _atlas;

        private BaseMotion  _currentMotion;
        /// <summary>
        /// Lines left for the current motion. It starts at 0, so the first line start always picks
        /// a motion.
        /// </summary>
        private int         _lineCount;
        /// <summary>
        /// Names of the last two chosen motion types; SelectNextMotion excludes them from its next
        /// pick.
        /// </summary>
        private List<String> _motionHistory;

        /// <summary>
        /// NumLines is how many line starts a motion keeps before another is chosen. Pre is the gap
        /// before a line that the motion wants; selection compares it with the time since the
        /// previous line ended, and it is passed to the outgoing motion's Cleanup.
        /// </summary>
        internal class MotionInfo
        {
            public float    Pre, Post;
            public int      NumLines;
        }
        /// <summary>
        /// Every type SelectNextMotion can return is looked up here by indexer, so a type without
        /// an entry would throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Type, MotionInfo> _motionInfo;
        private MotionInfo  _currentMotionInfo;

        public Spark()
        {
            _motionInfo = new Dictionary<Type, MotionInfo>
            {
                {typeof(BlackBlockCircleMask),         
                    new MotionInfo{NumLines=1, Pre=0.3f, Post=0.65f}},

                {typeof(BlackWhiteThreeLines),         
                    new MotionInfo{NumLines=1, Pre=0.3f, Post=0.05f}},

                {typeof(DiagonalMaskOpenClose),        
                    new MotionInfo{NumLines=1, Pre=0.7f, Post=0.0f}},

                {typeof(DiagonalMaskRTL),              
                    new MotionInfo{NumLines=2, Pre=0.2f, Post=0.1f}},

                {typeof(LargeTextFill),                
                    new MotionInfo{NumLines=1, Pre=0.1f, Post=0.2f}},

                {typeof(OneLastBigWord),               
                    new MotionInfo{NumLines=1, Pre=0.3f, Post=0.3f}},

                {typeof(OpeningInvertedDia),           
                    new MotionInfo{NumLines=1, Pre=0.1f, Post=0.1f}},

                {typeof(PerspectiveSideBySide),        
                    new MotionInfo{NumLines=2, Pre=0.2f, Post=0.0f}},

                {typeof(PerspectiveTwoLines),          
                    new MotionInfo{NumLines=1, Pre=0.2f, Post=0.0f}},

                {typeof(RotateSpotlight),              
                    new MotionInfo{NumLines=1, Pre=0.7f, Post=0.05f}},

                {typeof(StripeMaskWithTriangles),      
                    new MotionInfo{NumLines=1, Pre=0.3f, Post=0.05f}},

                {typeof(ThreeAreaSplit),               
                    new MotionInfo{NumLines=1, Pre=0.0f, Post=0.5f}},

                {typeof(ThreeLinesWithRipples),        
                    new MotionInfo{NumLines=1, Pre=0.4f, Post=0.13f}},

                {typeof(TwoLinesCeilAndFloor),         
                    new MotionInfo{NumLines=2, Pre=0.4f, Post=0.25f}},

                {typeof(TwoLinesMaskOutFromCenter),    
                    new MotionInfo{NumLines=1, Pre=0.2f, Post=0.15f}},

                {typeof(TwoLinesZoomUp),               
                    new MotionInfo{NumLines=1, Pre=0.1f, Post=0.0f}},

            };
        }

        public override void Init(LyricData data)
        {
            base.Init();
            _data = data;
            _data.RemoveEmptyLines();
            _data.ToUpper();

            _sequencer  = new Sequencer(_data);
            _sequencer.Offset = 0.7f;

            var font = FontNames.VIBE_COMPRESSED_BOLD;
            // Japanese lyrics get a different font; OnLineStart applies the same check to set T
            // and H on each new motion.
            if (_data.Language == "ja")
                font = FontNames.A_OTF_RYUMIN_PRO_R_KL;

            // The atlas is built from AllText after RemoveEmptyLines and ToUpper have run, and
            // OnFontLoaded is called when it is ready.
            SDFFontLoader.Load(font, _data.AllText, OnFontLoaded);
            _motionHistory = new List<string>( );
        }

        private void OnFontLoaded(SDFFontSubsetAtlas atlas)
        {
            // A layer destroyed while the font loaded frees the atlas at once.
            if (this == null) { atlas.Destroy(); return; }
            _atlas = atlas;
            // Handlers are attached only here because every motion they create is given Font =
            // _atlas.
            _sequencer.LineStart += this.OnLineStart;
            _sequencer.LineEnd   += this.OnLineEnd;
            _sequencer.WordStart += this.OnWordStart;
            _sequencer.Beat      += this.OnBeat;

            // An Interlude covers the time before the first line; OnBeat forwards beats only to a
            // motion of this type.
            _currentMotion = NewMotion<Interlude>();
        }

        public override float CurrentTime
        {
            set 
            {
                _sequencer.CurrentTime = value;
            }
        }

        private void OnLineStart(object sender, LyricEventArgs ev)
        {
            // Worked example: a motion with NumLines 2 sets the count to 2. The next line start
            // decrements it to 1 and keeps the motion; the one after decrements it to 0 and
            // switches.
            if (--_lineCount <= 0)
            {
                var prev = _currentMotion;

                var type = SelectNextMotion(ev.Element);
                // The info is read before the motion is created because it sets the new line count
                // and is also what the previous motion's Cleanup receives.
                _currentMotionInfo = _motionInfo[type];

                _currentMotion = NewMotion(type);

                if (_data.Language == "ja")
                {
                    _currentMotion.T = 7;
                    _currentMotion.H = 86;
                }

                _lineCount = _currentMotionInfo.NumLines;

                // The old motion is cleaned up after the new one exists. It gets the new motion's
                // info so it can time its exit against the new Pre, as StripeMaskWithTriangles
                // does.
                if (prev != null)
                    prev.Cleanup(_currentMotionInfo);
            }

            // Called for every line, including the second line of a two-line motion, where no
            // switch happens.
            _currentMotion.OnLineStart(ev.Element);
        }

        private Type SelectNextMotion(LyricElement el)
        {
            // A missing neighbour counts as a 10 s gap, which passes every threshold below.
            var timeFromPrevEnd = el.Previous == null 
                                  ? 10f : el.Start - el.Previous.End;
            var timeToNextStart = el.Next == null
                                  ? 10f : el.Next.Start - el.End;
            var motions = new List<Type>
            {
                typeof(DiagonalMaskOpenClose),
                typeof(LargeTextFill),
                typeof(RotateSpotlight),
                typeof(ThreeAreaSplit),
                typeof(StripeMaskWithTriangles),
                typeof(OpeningInvertedDia)
            };

            // BlackBlockCircleMask is offered only when the next line starts more than 0.2 s after
            // this one ends.
            if (timeToNextStart > 0.2f)
                motions.Add(typeof(BlackBlockCircleMask));

            // Line-based motions need at least two child elements; the next block needs at least
            // three.
            if (el.Children.Length >= 2)
            {
                motions.Add(typeof(TwoLinesMaskOutFromCenter));
                motions.Add(typeof(TwoLinesZoomUp));
                motions.Add(typeof(PerspectiveTwoLines));
            }

            if (el.Children.Length >= 3)
            {
                motions.Add(typeof(BlackWhiteThreeLines));
                motions.Add(typeof(ThreeLinesWithRipples));
                motions.Add(typeof(OneLastBigWord));
            }

            // The three types added here have NumLines 2 in the table, so they are offered only
            // when a next line exists and follows within 0.5 s.
            if (el.Next != null && timeToNextStart < 0.5f)
            {
                motions.Add(typeof(DiagonalMaskRTL));
                motions.Add(typeof(PerspectiveSideBySide));
                motions.Add(typeof(TwoLinesCeilAndFloor));
            }

            // History holds at most two names, so at least four of the six base types always
            // survive and the list is never empty.
            motions.RemoveAll(t => _motionHistory.Contains(t.Name));
            motions.Shuffle();

            // After the shuffle, the first type whose Pre is strictly less than the gap before
            // this line wins, so the pick is random among the types that fit.
            var ret = motions.FirstOrDefault(
            (t) => {
                return timeFromPrevEnd > _motionInfo[t].Pre;
            });

            // If no type fits, the three with the smallest shortfall are kept and one is picked at
            // random. For a gap of 0.05 and Pre values 0.1, 0.2, 0.3 and 0.7, the sort keys are
            // 0.05, 0.15, 0.25 and 0.65, so the first three are kept.
            if (ret == null)
            {
                motions = motions
                    .OrderBy((t) => -(timeFromPrevEnd - _motionInfo[t].Pre))
                    .Take(3).ToList();
                motions.Shuffle();
                ret = motions[0];
            }

            // The list is trimmed from the front, so it always holds the two most recent picks.
            _motionHistory.Add(ret.Name);
            if (_motionHistory.Count > 2)
                _motionHistory.RemoveAt(0);

            return ret;
        }

        private BaseMotion NewMotion<T>() where T: BaseMotion
        {
            var gameObject = NewGameObject(typeof(T).Name);
            var component = gameObject.AddComponent<T>();
            component.LyricData = _data;
            component.Layer = ID;
            component.DefaultCamera = _camera;
            component.Font  = _atlas;
            // Init is called last, after the data, layer, camera and font have been set.
            component.Init();

            return component;
        }

        /// <summary>
        /// Same setup as the generic overload, for a type chosen at run time; the cast throws if
        /// the type does not derive from BaseMotion.
        /// </summary>
        private BaseMotion NewMotion(Type type)
        {
            var gameObject = NewGameObject(type.Name);
            var component = (BaseMotion) gameObject.AddComponent(type);
            component.LyricData = _data;
            component.Layer = ID;
            component.DefaultCamera = _camera;
            component.Font  = _atlas;
            component.Init();

            return component;
        }

        protected void OnLineEnd(object sender, LyricEventArgs ev)
        {
            if (_currentMotion != null)
                _currentMotion.OnLineEnd(ev.Element);

            // On the last line, or a gap over 2 s, the motion is cleaned up with no next info (so
            // StripeMaskWithTriangles waits 0.2 s). It is replaced by an Interlude, which then
            // receives beats until the next switch.
            if (ev.Element.Next == null || ((ev.Element.Next.Start - ev.Element.End) > 2.0f)) {
                _currentMotion.Cleanup();
                _currentMotion = NewMotion<Interlude>();
            }
        }

        protected void OnWordStart(object sender, LyricEventArgs ev)
        {
            if (_currentMotion != null)
                _currentMotion.OnWordStart(ev.Element);
        }

        protected void OnBeat(object sender, LyricEventArgs ev)
        {
            // Beats are forwarded only while the current motion's type is named Interlude.
            if (_currentMotion.GetType().Name != "Interlude")
                return;

            _currentMotion.OnBeat(ev.Beat);
        }

        protected void Update()
        {
            if (_atlas == null)
                return;

            // While paused the sequencer is not advanced, so no lyric events fire.
            if (_pausing)
            {
                return;
            }

            _sequencer.Update();
        }

        public override void OnDestroy()
        {
            _data = null;

            _sequencer.LineStart -= this.OnLineStart;
            _sequencer.LineEnd   -= this.OnLineEnd;
            _sequencer.WordStart -= this.OnWordStart;
            _sequencer = null;

            // The atlas is still null if the layer is destroyed before loading finishes;
            // OnFontLoaded frees an atlas that arrives after that.
            _atlas?.Destroy();
            _atlas = null;

            base.OnDestroy();
        }

    }
}
