/*
 * Builds one randomized "wait" scene: the object rises from below the screen to above it while a
 * randomly chosen shape layout rises into place. StartMotion reads timing from the parent
 * sequencer, schedules the rising tween, sets a Y rotation from the parent's count of unshown
 * waits, then picks one of SetShapesA, B or C. Each of those calls SetShapesD at the end to add a
 * few extra cubes. The shape builders depend on _delay, _stageInTime and the _shapes list that
 * StartMotion sets up, so call StartMotion first. Hide works with the tween's onStart callback
 * through the shared _isHide and _isStart flags.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using System.Timers;
using LyricSpeaker.Core;
using LyricSpeaker.Motions.RaiseLine;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.RaiseLine
{
    public class WaitMotion : BaseMotion
    {
        public WaitMotion() : base()
        {
        }
        
        private float _delay;
        /// <summary>
        /// Equals offset + sequencer offset. Each cube's rise lasts 90% of this and starts after
        /// _delay. With offset 0.5 and sequencer offset 2, cubes start rising at 2 s and take 2.25
        /// s.
        /// </summary>
        private float _stageInTime;
        /// <summary>
        /// Passed to Utils.Hit for every cube, and that result becomes MakeShape's second argument.
        /// </summary>
        private int _blankFreq = 5;
        
        /// <summary>
        /// The base-class fields (_isFirst, _isWait, _parent) and the start callback are set before
        /// any tween is scheduled. The offset only delays this object's rise, while the start
        /// callback fires at offset plus the sequencer offset.
        /// </summary>
        public void StartMotion(RaiseLine parent, float offset = 0.0f, bool isFirst = false)
        {
            _isFirst = isFirst;
            _isWait = true;
            _parent = parent;
            _SetRotMotionTime();

            var delay = _parent.sequencer.Offset;
            // The rise lasts the sequencer offset scaled by waitMotionSpeed. For example, an
            // offset of 2 and a speed of 1.5 give a 3-second climb.
            var tweenTime = _parent.sequencer.Offset * _parent.waitMotionSpeed;
            _SetStartCallBack(offset + delay);

            gameObject.SetActive(false);
            // Starts inactive at 1.1 screen heights below centre, so it stays hidden until the
            // tween's onStart makes it active, and only if Hide has not been called.
            transform.localPosition = new Vector3(0.0f, -Utils.ScreenSize().height * 1.1f, 0.0f);
            LeanTween.moveLocalY(gameObject, Utils.ScreenSize().height, tweenTime).setEase(LeanTweenType.linear).setDelay(offset).
            setOnStart(() => {
                _isStart = true;
                if (!_isHide)
                {
                    gameObject.SetActive(true);
                }
            }).setOnComplete(_eStageOut);
            
            // Each wait is turned a further quarter turn. Index 0 gives -90°, index 1 gives -180°,
            // and index 2 gives -270°.
            int index = _parent.NoShowedWaitNum() - 1;
            _rot = -90.0f + index * -90.0f;
            transform.rotation = Quaternion.Euler(new Vector3(0.0f, _rot, 0.0f));

            _delay = delay;
            _stageInTime = offset + delay;
            _shapes = new List<Shape>();
            
            // The int overload of Range excludes its upper bound, so num is 0, 1 or 2, and the
            // default branch handles 2.
            var num = UnityEngine.Random.Range(0, 3);
            switch (num)
            {
                case 0:
                    SetShapesA();
                    break;
                    
                case 1:
                    SetShapesB();
                    break;
                    
                default:
                    SetShapesC();
                    break;
            }
        }
        
        /// <summary>
        /// Lays out a grid of 3–5 by 3–5 cubes (int Range excludes 6) with a spacing of 5–20% of
        /// screen width, around a random centre. Only points that pass _ContainPoint get a cube.
        /// </summary>
        public void SetShapesA()
        {
            var screenSize = Utils.ScreenSize();
            var center = new Vector2(UnityEngine.Random.Range(-screenSize.width * 0.25f, screenSize.width * 0.25f), UnityEngine.Random.Range(-screenSize.height * 0.15f, screenSize.height * 0.15f));
            var size = UnityEngine.Random.Range(3.0f,5.0f);
            var gridNumX = UnityEngine.Random.Range(3, 6);
            var gridNumY = UnityEngine.Random.Range(3, 6);
            var gridWidth = screenSize.width * UnityEngine.Random.Range(0.05f,0.2f);
            
            for (var ix = 0; ix < gridNumX; ix++)
            {
                for (var iy = 0; iy < gridNumY; iy++)
                {
                    // The grid is shifted by 0.65 of its span, not half. With 4 columns and a
                    // spacing of 100, x runs from -260 to 40 around the centre. Depth is random
                    // within ±2 screen heights.
                    var vec = new Vector3(ix * gridWidth - gridWidth * gridNumX * 0.65f  + center.x , iy * gridWidth - gridWidth * gridNumY * 0.65f + center.y, UnityEngine.Random.Range(-screenSize.height * 2.0f,screenSize.height * 2.0f));
                    if(_ContainPoint(screenSize, vec))
                    {
                        var cube = MakeShape(size,Utils.Hit(_blankFreq));
                        LeanTween.moveLocalY(cube, vec.y, _stageInTime * 0.9f).setDelay(_delay);
                        
                        // The cube is placed lower than its target y by 1–50% of screen height,
                        // and the delayed tween then lifts it to the grid row.
                        vec.y -= UnityEngine.Random.Range(screenSize.height * 0.01f, screenSize.height * 0.5f);
                        cube.transform.localPosition = vec;
                        var shape = new Shape(cube);
                        _shapes.Add(shape);
                    }
                }
            }
            
            SetShapesD();
        }

        /// <summary>
        /// Builds one horizontal row of 15–24 cubes at a random height near the centre. Cubes whose
        /// x falls outside the screen's half-width are dropped.
        /// </summary>
        public void SetShapesB()
        {
            var screenSize = Utils.ScreenSize();
            var size = UnityEngine.Random.Range(3.0f,7.0f);
            var num = UnityEngine.Random.Range(15,25);
            var y = UnityEngine.Random.Range(-screenSize.height * 0.1f, screenSize.height * 0.1f);
            var gridWidth = screenSize.width * UnityEngine.Random.Range(0.075f,0.1f);
            for(var i = 0; i < num; ++i)
            {
                // The row is centred on x = 0. With 20 cubes and a spacing of 80, x runs from -800
                // to 720. On a 1280-wide screen only the cubes between -640 and 640 are kept.
                var tmpVec = new Vector3(i * gridWidth - num * gridWidth * 0.5f, y, UnityEngine.Random.Range(-screenSize.height * 2.0f,screenSize.height * 2.0f));
              
                if(tmpVec.x > -screenSize.width * 0.5f && tmpVec.x < screenSize.width * 0.5f)
                {
                    var cube = MakeShape(size,Utils.Hit(_blankFreq));
                    LeanTween.moveLocalY(cube, tmpVec.y, _stageInTime * 0.9f).setDelay(_delay);
                   
                    tmpVec.y -= UnityEngine.Random.Range(screenSize.height * 0.01f, screenSize.height * 0.75f);
                    cube.transform.localPosition = tmpVec;
                    var shapeData = new Shape(cube);
                    _shapes.Add(shapeData);
                }
            }
            
            SetShapesD();
        }

        /// <summary>
        /// Places 31 points (i from 0 to 30) in a cross around a random centre. Each step turns a
        /// quarter circle, and the radius grows one grid step every four points, so the arms extend
        /// outward together. The last point sits at radius 0, on the centre.
        /// </summary>
        public void SetShapesC()
        {
            var screenSize = Utils.ScreenSize();
            var center = new Vector2(UnityEngine.Random.Range(-screenSize.width * 0.25f, screenSize.width * 0.25f), UnityEngine.Random.Range(-screenSize.height * 0.4f, screenSize.height * 0.1f));
            var size = UnityEngine.Random.Range(3.0f,7.0f);
            var gridWidth = screenSize.width * UnityEngine.Random.Range(0.075f,0.1f);
            var num = 30;
            var radius = 0.0f;
            
            for(var i = 0; i <= num; ++i)
            {
                // Because i=0 is a multiple of 4, the first ring already uses one grid width.
                // Points 0–3 use gw, points 4–7 use 2gw, and so on up to 8gw for points 28 and 29.
                if(i % 4 == 0)
                {
                    radius += gridWidth;
                }   
                if(i == num)
                {
                    radius = 0.0f;
                } 
                // Sin and cos of multiples of π/2 give the directions up (i=0), right (i=1), down
                // (i=2) and left (i=3), repeating.
                var angle = Mathf.PI / 2 * i;
                var tmpVec = new Vector3(center.x + Mathf.Sin(angle) * radius,  center.y + Mathf.Cos(angle) * radius , UnityEngine.Random.Range(-screenSize.height * 2.0f,screenSize.height * 2.0f));
                
                if(_ContainPoint(screenSize,tmpVec))
                {
                    var cube = MakeShape(size, Utils.Hit(_blankFreq));
                    LeanTween.moveLocalY(cube, tmpVec.y, _stageInTime * 0.9f).setDelay(_delay);
                
                    // Points on the vertical arm and the centre have an x within 1 unit of the
                    // centre. They all drop by the same 20% of screen height, while the side
                    // points drop by a random amount.
                    if (tmpVec.x >= (center.x - 1.0f) && tmpVec.x <= (center.x + 1.0f))
                    {
                        tmpVec.y -= screenSize.height * 0.2f;
                    }
                    else
                    {
                        tmpVec.y -= UnityEngine.Random.Range(screenSize.height * 0.05f, screenSize.height * 0.75f);
                    }

                    cube.transform.localPosition = tmpVec;
                    var shapeData = new Shape(cube);
                    _shapes.Add(shapeData);
                }
            }
        
            SetShapesD();
        }

        /// <summary>
        /// Adds 3–6 cubes at positions from _GetBlackPos, skipping any that fail _ContainPoint.
        /// Unlike the other builders, it places each cube at its target y without first lowering
        /// it.
        /// </summary>
        public void SetShapesD()
        {
            var screenSize = Utils.ScreenSize();
            var num = UnityEngine.Random.Range(3, 7);
            for (var i = 0; i < num; ++i)
            {
                var pos = _GetBlackPos();
                if (_ContainPoint(screenSize, pos))
                {
                    float size = UnityEngine.Random.Range(3.0f, 5.0f);
                    
                    // When Utils.Hit(3) is true, the cube becomes six times larger and is moved up
                    // by a quarter of the screen height.
                    if (Utils.Hit(3))
                    {
                        size *= 6.0f;
                        pos.y += screenSize.height * 0.25f;
                    }

                    var cube = MakeShape(size, Utils.Hit(_blankFreq));
                    LeanTween.moveLocalY(cube, pos.y, _stageInTime * 0.9f).setDelay(_delay);

                    cube.transform.localPosition = pos;
                    var shapeData = new Shape(cube);
                    _shapes.Add(shapeData);
                }
            }
        }
        
        /// <summary>
        /// If the rise has not started yet, onStart will see _isHide and keep the object inactive.
        /// After it starts, the object is hidden only while _rot is negative.
        /// </summary>
        public void Hide()
        {
            _isHide = true;
            if(!_isStart || _rot < 0.0f)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
