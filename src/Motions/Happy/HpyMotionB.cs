/*
 * Shows one lyric line as scattered words, each over a randomly sized gradient box, with letters
 * sliding in one after another. StartAnimation sizes the text to fit, lays out words with
 * wrapping, and rebuilds the text smaller if the last row falls too low. It then adds one
 * HpyShapeBox per word to the back container and one HpyMotionBCharacter per letter. Update slowly
 * enlarges both containers, and Dispose releases letters, boxes and the back container before the
 * base cleanup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LyricSpeaker.Text;
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.Happy
{
	class HpyMotionB : HpySubMotion
	{
		/// <summary>
		/// Parent of the word boxes, built from the parent's back object id; each box copies its
		/// layer, and Update scales it together with the text container.
		/// </summary>
		private GameObject			_backContainer   = null;


		private List<HpyMotionBCharacter>	_charas=null;
		private List<HpyShapeBox>			_shapes=null;
		/// <summary>
		/// Top-left offsets of each word at the first text size, in word order; if the text is
		/// rebuilt smaller, these are multiplied by the shrink factor instead of being recomputed.
		/// </summary>
		private List<Vector3>				_wordPos = null;
		private float						_scale = 1.0f;

		public HpyMotionB(Happy parent) : base(parent)
		{
			_type = HpyMotionType.B;
			_CreateContainer(HpyOrigin.CENTER);
			_backContainer   = _CreateGameObject(_parent.backObjID, null);
			_charas=new List<HpyMotionBCharacter>();
			_shapes=new List<HpyShapeBox>();
		}

		/// <summary>
		/// Measures the line with a throwaway mesh at size 100, then scales that size so the widest
		/// word spans 80% of the screen width, assuming width grows in proportion to size. Example:
		/// width 1920 gives 1536, and a widest word of 768 returns 100 × 1536 / 768 = 200.
		/// </summary>
		private float _MaxSize(LyricElement e)
		{
			float _def=100.0f;

			Vector2 ss=HpyUtil.ScreenSize();
			float _maxWidth=ss.x*0.8f;
			LyricTextMesh t=LyricTextMesh.Create(e, _parent.atlas, _def, LyricTextMeshOrigin.TopLeft,_parent.tracking);

			float _max=0.0f;
			foreach(LyricTextMeshElement l in t){
				if(_max<l.Width){
					_max=l.Width;
				}
			}
			UnityEngine.Object.Destroy(t.gameObject);

			return _def*(_maxWidth/_max);
		}

		public override void StartAnimation(LyricEventArgs ev)
		{
			_parent.IsBgBlack=false;

			float _maxSize=_MaxSize(ev.Element);

			float _minSize=100.0f;
			// Random size from 100 to 150, but never above the fitting size, so a long word can
			// push it below 100.
			float _size=Mathf.Min(UnityEngine.Random.Range(_minSize,150.0f),_maxSize);

			LyricTextMesh _wordText = LyricTextMesh.Create(ev.Element, _parent.atlas, _size, LyricTextMeshOrigin.TopLeft, _parent.tracking);

			_wordText.gameObject.layer=_container.layer;
			_wordText.transform.SetParent(_container.transform);

			_SetWordPos(_wordText);

			//文字の高さよりも決まった座標のYの絶対値が大きい時は
			//文字が画面に入りきらないので縮小してやり直す。
			float _heightPos=Mathf.Abs(_wordPos[_wordPos.Count-1].y-_size);

			Vector2 _screenSize=HpyUtil.ScreenSize();
			float _maxHeight=_screenSize.y*0.9f;

			float _textScale=1.0f;
			// Example: height 1080 gives a limit of 972; a last word at y -1100 with size 100
			// gives 1200, so the scale is 0.81 and the text is rebuilt at size 81. The new mesh
			// must be re-layered, re-parented and anchored at the same corner _SetWordPos used.
			if(_heightPos>_maxHeight){

				_textScale=_maxHeight/_heightPos;

				_size=_size*_textScale;

				UnityEngine.Object.Destroy(_wordText.gameObject);
				_wordText=null;

				_wordText = LyricTextMesh.Create(ev.Element, _parent.atlas, _size, LyricTextMeshOrigin.TopLeft, _parent.tracking);
				_wordText.gameObject.layer=_container.layer;
				_wordText.transform.SetParent(_container.transform);

				_wordText.transform.localPosition = new Vector3(-HpyUtil.ScreenSize().x* 0.5f,HpyUtil.ScreenSize().y* 0.5f,0); 
			
			}

			HpyUtil.SetColor(_wordText,Color.white);


			int _textCharNum=HpyUtil.CharaNum(_wordText);
			int _wsId = 0;
			// Words are walked in the same order as _wordPos and ev.Element.Children, so all three
			// must hold the same number of entries.
			foreach (LyricTextMeshElement _wordMesh in _wordText) {

				var _wp=_wordPos[_wsId];
				_wordMesh.transform.localPosition=new Vector3(_wp.x*_textScale,_wp.y*_textScale,0);

				//単語のシェイプを作る
				_CreateShape(_wordMesh,_textCharNum,_wsId);

				int _sId = 0;
				int _sMax=_wordMesh.Element.Children.Length;

				//文字ごとのモーションをつける
				float _wordDelay=Mathf.Max(0,ev.Element.Children[_wsId].Start-ev.Element.Start);
				if(_wsId==0){
					_wordDelay+=0.2f;
				}

				foreach(LyricTextMeshElement _charMesh in _wordMesh){

					HpyMotionBCharacter _c=new HpyMotionBCharacter(_sId,_charMesh,_parent,_sMax,_wordDelay);
					_c.Start();
					_sId++;
					_charas.Add(_c);

				}

				_wsId++;
			}
		}

		/// <summary>
		/// Anchors the mesh at the top-left screen corner, then places words from 35% across and
		/// 22.5% down with 10% margins. A word reaching 90% of the width wraps to the left margin
		/// and drops by its height plus a margin; x then advances by the word width plus a random
		/// gap of up to one margin.
		/// </summary>
		private void _SetWordPos(LyricTextMesh text){
			
			_wordPos=new List<Vector3>();

			text.transform.localPosition = new Vector3(-HpyUtil.ScreenSize().x* 0.5f,HpyUtil.ScreenSize().y* 0.5f,0); 

			//文字の置き場所を決める
			Vector2 _margin=new Vector2(HpyUtil.ScreenSize ().x*0.1f,HpyUtil.ScreenSize ().y*0.1f);
			Vector3 _textPos=new Vector3(_margin.x+HpyUtil.ScreenSize().x*0.25f,-_margin.y-HpyUtil.ScreenSize().y*0.125f,0);
			foreach (LyricTextMeshElement word in text) {
				if(_textPos.x+word.Width>=HpyUtil.ScreenSize().x*0.9f){
					_textPos.x=_margin.x;
					_textPos.y=_textPos.y-(word.Height+_margin.y);
				}
				_wordPos.Add(_textPos);
				_textPos.x=_textPos.x+(word.Width+UnityEngine.Random.Range (0,_margin.x*1.0f));
			}
		}

		/// <summary>
		/// Places a box at the rectangle's center, offset by the text mesh position, then shifts it
		/// half a box toward its origin. The collapsed scale keeps one axis at 1 for edge origins
		/// and collapses both for CENTER. The box grows staggered by word index, collapses at 95%
		/// of LineTime2, and is deactivated.
		/// </summary>
		private void _CreateShape(LyricTextMeshElement baseMesh,int total,int wordId)
		{
			var _wordShape = new GameObject();
			_wordShape.layer=_backContainer.layer;
			_wordShape.transform.SetParent(_backContainer.transform);
			_wordShape.AddComponent<HpyAutoDispose>();

			//子供の合計の幅と高さがどこかに含むシェイプを作る
			Rect _shapeSize = _RandomShapeSize(baseMesh);

			HpyShapeBox _shape = new HpyShapeBox(_shapeSize,_wordShape,_RandomShapeColor(),_RandomOrigin(),0.9f,UnityEngine.Random.Range(0.5f,1.0f));
			_shapes.Add(_shape);

			Transform _pt=baseMesh.transform.parent;
			_wordShape.transform.localPosition=new Vector3(_shapeSize.x+_pt.transform.localPosition.x,_shapeSize.y+_pt.transform.localPosition.y,0);

			//シェイプをテキストで止めるようにする
			Vector3 _closeThis=new Vector3(0,0,1);
			switch (_shape.origin) {
			case HpyOrigin.TOP:
				_wordShape.transform.localPosition=new Vector3(_wordShape.transform.localPosition.x,_wordShape.transform.localPosition.y+_shapeSize.height*0.5f,_wordShape.transform.localPosition.z);
				_closeThis.x=1;
				break;
			case HpyOrigin.BOTTOM:
				_wordShape.transform.localPosition=new Vector3(_wordShape.transform.localPosition.x,_wordShape.transform.localPosition.y-_shapeSize.height*0.5f,_wordShape.transform.localPosition.z);
				_closeThis.x=1;
				break;
			case HpyOrigin.LEFT:
				_wordShape.transform.localPosition=new Vector3(_wordShape.transform.localPosition.x-_shapeSize.width*0.5f,_wordShape.transform.localPosition.y,_wordShape.transform.localPosition.z);
				_closeThis.y=1;
				break;
			case HpyOrigin.RIGHT:
				_wordShape.transform.localPosition=new Vector3(_wordShape.transform.localPosition.x+_shapeSize.width*0.5f,_wordShape.transform.localPosition.y,_wordShape.transform.localPosition.z);
				_closeThis.y=1;
				break;
			}
			_shape.transform.localPosition=new Vector3(_shape.transform.localPosition.x,_shape.transform.localPosition.y,0);

			//シェイプのアニメーション
			var _tm=new HpyMotionTime(Mathf.Min(_parent.LineTime3(2)*0.2f, 1.0f),0.5f,total);

			_shape.transform.localScale=_closeThis;
			LeanTween.scale(_shape.gameObject,new Vector3(1,1,1),_tm.anm).setEase(LeanTweenType.easeInOutExpo).setDelay(wordId*_tm.delay);
			LeanTween.scale(_shape.gameObject,_closeThis,0.5f).setEase(LeanTweenType.easeInOutExpo).setDelay(_parent.LineTime2()*0.95f).setOnComplete(()=>{
				_shape.gameObject.SetActive(false);
			});
		}

		/// <summary>
		/// Returns a rectangle whose x,y is a center, padded by 3% of the screen width. Case 0,
		/// forced when HpyUtil.Hit(2) succeeds, hugs the word; cases 1 and 3 stretch height up or
		/// down, and 2 and default stretch width right or left. Example: height 80, pad 57.6,
		/// height 500 in case 1 puts the center at c+152.4, with the bottom edge 57.6 below the
		/// word.
		/// </summary>
		private Rect _RandomShapeSize(LyricTextMeshElement baseMesh){

			int _r;
			if(HpyUtil.Hit(2)){
				_r=0;
			}else{
				_r=HpyUtil.Rand(0,4);
			}

			Rect _shapeSize= new Rect();

			Vector2 _targetSize=HpyUtil.ScreenSize();

			Vector3 _wordPos=baseMesh.transform.localPosition;
			_wordPos.x+=baseMesh.Width*0.5f;
			_wordPos.y-=baseMesh.Height*0.5f;

			float _m=_targetSize.x*0.03f;

			switch (_r) {
			case 0:
				_shapeSize.width=baseMesh.Width+_m;
				_shapeSize.height=baseMesh.Height+_m;
				_shapeSize.x=_wordPos.x;
				_shapeSize.y=_wordPos.y;
				break;
			case 1:
				_shapeSize.width=baseMesh.Width+_m;
				_shapeSize.height=UnityEngine.Random.Range(baseMesh.Height+_m,_targetSize.y);
				_shapeSize.x=_wordPos.x;
				_shapeSize.y=_wordPos.y+_shapeSize.height*0.5f-baseMesh.Height*0.5f-_m;
				break;
			case 2:
				_shapeSize.width=UnityEngine.Random.Range(baseMesh.Width+_m,_targetSize.x);
				_shapeSize.height=baseMesh.Height+_m;
				_shapeSize.x=_wordPos.x+_shapeSize.width*0.5f-baseMesh.Width*0.5f-_m;
				_shapeSize.y=_wordPos.y;
				break;
			case 3:
				_shapeSize.width=baseMesh.Width+_m;
				_shapeSize.height=UnityEngine.Random.Range(baseMesh.Height+_m,_targetSize.y);
				_shapeSize.x=_wordPos.x;
				_shapeSize.y=_wordPos.y-_shapeSize.height*0.5f+baseMesh.Height*0.5f+_m;
				break;
			default:
				_shapeSize.width=UnityEngine.Random.Range(baseMesh.Width+_m,_targetSize.x);
				_shapeSize.height=baseMesh.Height+_m;
				_shapeSize.x=_wordPos.x-_shapeSize.width*0.5f+baseMesh.Width*0.5f+_m;
				_shapeSize.y=_wordPos.y;
				break;
			}

			return _shapeSize;
		}

		private HpyShapeColorType _RandomShapeColor(){
			List<HpyShapeColorType> _colorTypes= new List<HpyShapeColorType>(){
				HpyShapeColorType.GRD_TOP_RIGHT,
				HpyShapeColorType.GRD_TOP_LEFT,
				HpyShapeColorType.GRD_BOTTOM_LEFT,
				HpyShapeColorType.GRD_BOTTOM_RIGHT,
				HpyShapeColorType.GRD_TOP_BOTTOM,
				HpyShapeColorType.GRD_BOTTOM_TOP,
			};

			return HpyUtil.RandArr(_colorTypes);
		}

		/// <summary>
		/// CENTER leaves the box unshifted in _CreateShape and collapses it on both axes.
		/// </summary>
		private HpyOrigin _RandomOrigin(){
			List<HpyOrigin> _origins= new List<HpyOrigin>(){
				HpyOrigin.CENTER,
				HpyOrigin.TOP,
				HpyOrigin.BOTTOM,
				HpyOrigin.RIGHT,
				HpyOrigin.LEFT,
			};

			return HpyUtil.RandArr(_origins);
		}

		/// <summary>
		/// Adds 0.02 per second of frame time, so the scale is 1.1 after 5 seconds; nothing in this
		/// class resets it.
		/// </summary>
		public override void Update()
		{	
			_scale+=0.02f*Time.deltaTime;
			_container.transform.localScale=new Vector3(_scale,_scale,_scale);	
			_backContainer.transform.localScale=new Vector3(_scale,_scale,_scale);	
		}

		/// <summary>
		/// Letters go first so their tweens are cancelled, then the boxes; each reference is
		/// nulled, so a second call skips it.
		/// </summary>
		public override void Dispose()
		{
			if(_charas!=null){
				foreach (var _c in _charas){
					_c.Dispose();
				}
				_charas=null;
			}

			if(_shapes!=null){
				foreach (var _s in _shapes){
					_s.Dispose();
				}
				_shapes=null;
			}

			if (_backContainer != null)
			{
				UnityEngine.Object.Destroy(_backContainer);
				_backContainer = null;
			}

			_wordPos = null;

			base.Dispose ();
		}
	}
}
