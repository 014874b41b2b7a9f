/*
 * Shows one lyric line as ten stacked copies: copy 0 and nine shadow copies whose letters share
 * per-column target and default positions taken from an HpyPositionTable. StartAnimation sizes the
 * text, decides how many rows fit, builds the copies, assigns positions, and starts every letter
 * with one shared callback. That callback runs once per line: it reveals hidden copies on the
 * other rows, brings in black bands around the text, and pushes both containers along z. Update
 * drifts both containers sideways.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
	class HpyMotionC : HpySubMotion
	{
		//1ラインの歌詞を分割して持つ
		private List<List<HpyMotionCCharacter>>		_parts;

		private List<LyricTextMesh>					_duplicateText; //mainMeshとやりたいことは分かるが、アルファ値が影響しないように

		private List<HpyShapeBox>					_shapes; //アニメーションが終わったらDispose


		private int				_lineNum = 0;
		private int 			_mainLineId=0; //メイン文字列が表示される行のIndex
		private Rect			_textSize=new Rect();
		private Vector2			_margin = new Vector2();

		/// <summary>
		/// Ends as the last copy built; _CreateShape centers the black bands on its mesh bounds.
		/// </summary>
		private LyricTextMesh _baseText=null;

		/// <summary>
		/// Set by the first letter callback so later callbacks return at once.
		/// </summary>
		private bool _isStartDuplicateTextMotion=false;

		private GameObject			_backContainer   = null;  //シェイプを保持するコンテナ
		private GameObject			_frontContainer;

		private float	_scale=1.0f;
		private HpyPositionTable _table;

		public HpyMotionC(Happy parent) : base(parent)
		{
			_type = HpyMotionType.C;
			_CreateContainer(HpyOrigin.CENTER);
			_backContainer   = _CreateGameObject(_parent.backObjID, null);
			_frontContainer  = _CreateGameObject(_parent.frontObjID, null);
		}

		public override void StartAnimation(LyricEventArgs ev)
		{
			_parent.IsBgBlack=false;

			//各リストのセットアップと
			_parts=new List<List<HpyMotionCCharacter>>();
			_shapes = new List<HpyShapeBox>();

			int _multi=10;

			float _wide=HpyUtil.ScreenSize().x*0.6f;

			//文字の大きさを決める
			LyricTextMesh _wordText = CreateText(ev,LyricTextMeshOrigin.Center,100);
			// Example: width 1920 makes 1152 the target; a width of 576 at size 100 gives scale 2.
			_scale=_wide/_wordText.Width;

			//MeshSizeは文字列の幅、高さを表していて毎回計算されるのでそれを保持しておく
			_textSize=new Rect(0,0,_wordText.Width*_scale,_wordText.Height*_scale);


			_table=new HpyPositionTable(_textSize.height*1.5f);

			//ラインの空きを開ける間隔を決める
			_margin=new Vector2(0,HpyUtil.ScreenSize().y*0.05f);

			//文字列が収まる最大の行数を決める
			_lineNum=Mathf.FloorToInt(HpyUtil.ScreenSize().y/(_textSize.height+_margin.y))+1;

			//スペースを除いた文字数
			int _charNum = HpyUtil.CharaNum (_wordText);

			//文字列の合計が多すぎる時は１行にする
			if(_charNum*_lineNum+_charNum*(_multi-1)>=400){
				// Example: height 1080, text height 150 and margin 54 give floor(1080/204)+1 = 6
				// rows. With 20 letters the total is 120 + 180 = 300 and stays; 30 letters give
				// 450 and drop to one row.
				_lineNum=1;
			}

			//主役文字列が表示される行のIndex
			_mainLineId=UnityEngine.Random.Range(0,Mathf.Max(0,_lineNum-2));

			//動く文字列のセットアップ
			// Each copy's letters receive _parts.Count, which is m+1 when that copy is built.
			for (int _m=0;_m<_multi;_m++){

				//list<Character> 配列[]の作成,画面外で初期化
				_parts.Insert(_m,new List<HpyMotionCCharacter>()); 

				//LyricTextMeshのインスタンス作成
				_CreateMoveText(_m,ev,(_m!=0));

			}

			// Runs only after every copy exists, because each column's target is written into all
			// ten copies by index.
			_SetupAnimation();

			//多重文字列のセットアップ
			_DuplicateLine(ev);

			// Example: width 1920 and text width 1152 give an x between -192 and -576; the front
			// container copies it so both drift in step.
			_container.transform.localPosition=new Vector3(HpyUtil.ScreenSize().x*0.5f-_textSize.width-UnityEngine.Random.Range(0,(HpyUtil.ScreenSize().x-_textSize.width)*0.5f),0,0);
			_frontContainer.transform.localPosition=_container.transform.localPosition;

			//基底になるTextを消す
			UnityEngine.Object.Destroy(_wordText.gameObject);
		}

		/// <summary>
		/// Builds one copy on the main row at the shared scale; _parts[id] must already exist
		/// because letters are appended to it. posTg2 keeps each letter's start position for
		/// _GetTarget1FromDir to restore.
		/// </summary>
		private void _CreateMoveText(int id,LyricEventArgs ev,bool isShadow){
			//LyricTextMeshのインスタンス作成

			LyricTextMesh _wordText = CreateText(ev,LyricTextMeshOrigin.Center,100);

			_wordText.gameObject.layer=_frontContainer.layer;
			_wordText.transform.SetParent(_frontContainer.transform);
			// Example: with 6 rows, _mainLineId is 0 to 3 because int Random.Range excludes its
			// upper bound. Row 2 sits at 540 - 54 - 2×204 = 78.
			_wordText.transform.localPosition=new Vector3(0,HpyUtil.ScreenSize().y*0.5f-_margin.y-(_margin.y+_textSize.height)*_mainLineId,0);
			_wordText.transform.localScale=new Vector3(_scale,_scale,_scale);


			_baseText=_wordText;

			//文字ごとにMotionCharacterの作成して配列に入れて保持
			foreach (LyricTextMeshElement _wordMesh in _wordText) {
				foreach (LyricTextMeshElement chara in _wordMesh) {

					//文字のキャラクター（オブジェクト・位置など）を作成し
					HpyMotionCCharacter _c = new HpyMotionCCharacter(_parts.Count,_parts[id].Count,isShadow,chara,_parent);

					//文字が目標に到着後、現在のポジションに戻す為にそれを保持しておく
					_c.posTg2=_c.mesh.transform.localPosition;

					//キャラクター格納の配列に順次追加
					_parts[id].Add(_c);
				}
			}
		}

		/// <summary>
		/// For each column, picks LEFT or TOP with HpyUtil.Hit(3) and copies copy 0's target to
		/// that column in every copy, so all copies need equal letter counts. _SetDef reads the
		/// dir1 values set here, so it must come after.
		/// </summary>
		private void _SetupAnimation(){
			int _i = 0;
			int _j = 0;

			//第１ポジション
			/*
			1列の行につき移動場所が同じ
			*/
			int _parts0Count=_parts[0].Count;
			int _partsCount=0;
			for (;_j<_parts0Count;_j++){
				_i = 0;
				_partsCount=_parts.Count;
				HpyMotionDir _dir=new HpyMotionDir();
				if(HpyUtil.Hit(3)){
					_dir=HpyMotionDir.LEFT;
				}else{
					_dir=HpyMotionDir.TOP;
				}
				//ポジションのパターン1
				Vector3 _tg1=_GetTarget1FromDir(_parts[0][_j],_dir);//(0,n)のポジション1を基準とし
				for (;_i<_partsCount;_i++){
					var _st=_parts[_i][_j];
					_st.posTg1=_tg1;
				}
			}

			//ポジション２をデフォルトに移す
			_SetDef();

			//アニメーション開始
			_j = 0;
			_parts0Count=_parts.Count;
			for (;_j<_parts0Count;_j++){ 
				_i = 0;
				_partsCount=_parts[_j].Count;
				for (;_i<_parts[_j].Count;_i++){ 
					_parts[_j][_i].Start(_StartMotionDuplicateText);
				}
			}
		}

		/// <summary>
		/// Restores posTg2, converts to world space, and asks the table for a block. TOP and BOTTOM
		/// keep x and take the block's y; RIGHT and default keep y and take its x. Without a block,
		/// the letter's own point is kept. The block is freed at once, and the point is converted
		/// back to local space.
		/// </summary>
		private Vector3 _GetTarget1FromDir(HpyMotionCCharacter chara,HpyMotionDir dir){

			chara.mesh.transform.localPosition=chara.posTg2;
			Vector3 _pos=chara.mesh.transform.TransformPoint(chara.posTg2);
			Vector2 _nPos=new Vector2(_pos.x,_pos.y);
			Vector3 _setThis=_pos;
			//文字列が貼り付ける座標を決める
			Vector2 _base=new Vector2(HpyUtil.ScreenSize().x*0.1f,HpyUtil.ScreenSize().x*0.4f);


			HpyPositionTableBlock _block;
			switch(dir){
				case HpyMotionDir.TOP:
					_block=_table.UsePositionFixX(_pos.x,_nPos,_base);
					if(_block!=null){
						_setThis.y=_block.ToV3().y;
					}
					break;
				case HpyMotionDir.RIGHT:
					_block=_table.UsePositionFixY(_pos.y,_nPos,_base);
					if(_block!=null){
						_setThis.x=_block.ToV3().x;
					}
					break;
				case HpyMotionDir.BOTTOM:
					_block=_table.UsePositionFixX(_pos.x,_nPos,_base);
					if(_block!=null){
						_setThis.y=_block.ToV3().y;
					}
					break;
				default:
					_block=_table.UsePositionFixY(_pos.y,_nPos,_base);
					if(_block!=null){
						_setThis.x=_block.ToV3().x;
					}
					break;
			}
			if(_block!=null){
				_block.isUse=false;
			}

			//登録した場所を文字列のローカル座標で表現する
			Vector3 _spos=chara.mesh.transform.InverseTransformPoint(_setThis);
			chara.dir1=dir;
			return new Vector3(_spos.x,_spos.y,0);
		}

		//定位置
		private void _SetDef(){
			// Starts from copy 0's posTg1 and picks the axis from the previous letter's dir1, or
			// LEFT for the first letter. The result is written to posDef across the column; the
			// table base here is 0.3 × width, against 0.4 for targets.
			for (int _j=0,_partsCount=_parts[0].Count;_j<_partsCount;_j++){
				var _st=_parts[0][_j];
				var _mesh=_st.mesh;

				Vector3 _pos=_mesh.transform.TransformPoint(_st.posTg1);
				Vector2 _nPos=new Vector2(_pos.x,_pos.y);


				//文字列が貼り付ける座標を決める
				Vector2 _base=new Vector2(HpyUtil.ScreenSize().x*0.1f,HpyUtil.ScreenSize().x*0.3f);

				Vector3 _setThis=_pos;

				HpyMotionDir _preDir=HpyMotionDir.LEFT;
				if(_j>0){
					var _beforeChara=_parts[0][_j-1];
					_preDir=_beforeChara.dir1;
				}


				//前の文字の方向を基準とする
				HpyPositionTableBlock _block;

				switch(_preDir){
					case HpyMotionDir.LEFT:
						_block=_table.UsePositionFixY(_pos.y,_nPos,_base);
						if(_block!=null){
							_setThis.x=_block.ToV3().x;
						}
						break;
					case HpyMotionDir.TOP:
						_block=_table.UsePositionFixX(_pos.x,_nPos,_base);
						if(_block!=null){
							_setThis.y=_block.ToV3().y;
						}
						break;
					case HpyMotionDir.RIGHT:
						_block=_table.UsePositionFixY(_pos.y,_nPos,_base);
						if(_block!=null){
							_setThis.x=_block.ToV3().x;
						}
						break;
					default:
						_block=_table.UsePositionFixX(_pos.x,_nPos,_base);
						if(_block!=null){
							_setThis.y=_block.ToV3().y;
						}
						break;
				}
				if(_block!=null){
					_block.isUse=false;
				}

				//登録した場所を文字列のローカル座標で表現する
				Vector3 _spos=_mesh.transform.InverseTransformPoint(_setThis);

				for (int _i=0,_lineCount=_parts.Count;_i<_lineCount;_i++){
					var _p=_parts[_i][_j];
					_p.posDef=_spos;
				}
			}
		}

		//文字列の画面内から指定距離だけ離れた空間の方向
		private List<int> _GetSpaceDir(HpyMotionCCharacter c,float maxDist=0){
			// Sides are tested in the order left, up, right, down, so codes come out ascending and
			// the list may be empty; with maxDist 0, any positive gap counts.
			var _space=new List<int>();
			var _pos=c.posTg1;

			if(_pos.x>maxDist){ _space.Add(0); } //左にあいてる
			if(_pos.y>maxDist){ _space.Add(1); } //上にあいてる
			var _sSize=HpyUtil.ScreenSize();
			if(_sSize.x-_pos.x>maxDist){ _space.Add(2); } //右にあいてる
			if(HpyUtil.ScreenSize().y-_pos.y>maxDist){ _space.Add(3); } //下にあいてる

			return _space;
		}





		/// <summary>
		/// 主役行以外の行に多重文字列を作る
		/// </summary>
		/// <param name="ev">Ev.</param>
		private void _DuplicateLine(LyricEventArgs ev)
		{
			//アルファ値が影響しないようにする為に行ごとにインスタンスを変えて作る

			_duplicateText=new List<LyricTextMesh>();
			// Row l uses the same y formula as the main row but a top-left origin. With one row,
			// the main row is the only row, so the list stays empty.
			for (int _l=0;_l<_lineNum;_l++){

				//主役行以外
				if(_l!=_mainLineId){

					//LyricTextMeshのインスタンス作成
					LyricTextMesh _wordText = CreateText(ev,LyricTextMeshOrigin.TopLeft,100);
					_wordText.transform.localPosition=new Vector3(0,HpyUtil.ScreenSize().y*0.5f-_margin.y-_l*(_textSize.height+_margin.y),0);
					_wordText.transform.localScale=new Vector3(_scale,_scale,1.0f);
					_wordText.Alpha=0;

					_duplicateText.Add(_wordText);

					HpyUtil.SetColor(_wordText,Color.white);
				}
			}
		}

		//多重文字列終了後処理
		private void _StartMotionDuplicateText(){

			//多重文字列終了後の移動が始まっているなら
			//ポジションをデフォルトに移し多重文字列が消える際には呼ばない。
			if (_isStartDuplicateTextMotion) return;

			_isStartDuplicateTextMotion = true;

			// Both containers wait 2.5 animation lengths, then move along local z by the camera's
			// far clip distance over one length.
			var _time = new HpyMotionTime (_parent.LineTime3 (2.0f) * 0.2f, 1.0f, 1);

			//多重文字列を出す
			for (int _i=0,_duplicateTextCount=_duplicateText.Count;_i<_duplicateTextCount;_i++){

				var _m=_duplicateText[_i];
				_m.Alpha=1;
			}

			//文字列の周りのシェイプを出す
			_CreateShape();

			//文字列移動遅延
			var _ttm=_time.anm*2.5f;

			//多重文字列移動
			LeanTween.moveLocalZ(_container,_container.transform.localPosition.z-_parent.Camera.farClipPlane,_time.anm).setEase(LeanTweenType.easeInOutExpo).setDelay(_ttm);
			//前面文字列移動
			LeanTween.moveLocalZ(_frontContainer,_frontContainer.transform.localPosition.z-_parent.Camera.farClipPlane,_time.anm).setEase(LeanTweenType.easeInOutExpo).setDelay(_ttm);
		}

		//背面シェイプ作成
		private void _CreateShape(){
			//背面シェイプ格納のQuadをメインテキストのyに配置する
			_backContainer.transform.position=new Vector3(0,_baseText.transform.TransformPoint(_baseText.MeshBounds.center).y,0);

			Vector2 _screenSize=HpyUtil.ScreenSize();

			int _shapeId=0;
			int _mxShape=3;
			var _offset=0.3f;
			// Three pairs of full-screen black boxes: one starts at +screen height and stops at
			// +(half text height + quarter margin), and its partner mirrors it on the negative
			// side. Pairs are staggered after 0.4 lengths, the last uses 1.0 instead of 0.3, and
			// all leave toward ±10 after twice _tm.total.
			var _tm=new HpyMotionTime(_parent.LineTime3(2)*0.2f,0.7f,_mxShape);

			for (;_shapeId<_mxShape;_shapeId++){

				//背面シェイプ（下）
				//下から来る方
				var _bg=new HpyShapeBox(new Rect(0,0,_screenSize.x,_screenSize.y),_backContainer,HpyShapeColorType.BLACK,HpyOrigin.BOTTOM,_shapeId!=_mxShape-1?_offset:1.0f,0.5f);
				_bg.transform.localPosition=new Vector3(0,_screenSize.y,0);

				float _tmm=_tm.anm*0.4f;

				LeanTween.moveLocal(_bg.gameObject,new Vector3(0,_textSize.height * 0.5f +_margin.y* 0.25f,0),_tm.anm).setEase(LeanTweenType.easeInOutExpo).setDelay(_tmm+_shapeId*_tm.delay);
				//下から来る方が消えて行くアニメーションは逆方向に画面の外から出る
				LeanTween.moveLocal(_bg.gameObject,new Vector3(0,-10,0),_tm.anm*1.25f).setEase(LeanTweenType.easeInOutExpo).setDelay(_tm.total*2+_shapeId*_tm.delay*0.5f);

				//背面シェイプ（上）
				//上から来る方
				var _up=new HpyShapeBox(new Rect(0,0,_screenSize.x,_screenSize.y),_backContainer,HpyShapeColorType.BLACK,HpyOrigin.TOP,_shapeId!=_mxShape-1?_offset:1.0f,0.5f);
				_up.transform.localPosition=new Vector3(0,-_screenSize.y,0);
				LeanTween.moveLocal(_up.gameObject,new Vector3(0,-_textSize.height*0.5f -_margin.y* 0.25f,0),_tm.anm).setEase(LeanTweenType.easeInOutExpo).setDelay(_tmm+_shapeId*_tm.delay);
				//上から来る方が消えて行くアニメーションは逆方向に画面の外から出る
				LeanTween.moveLocal(_up.gameObject,new Vector3(0, 10,0),_tm.anm*1.25f).setEase(LeanTweenType.easeInOutExpo).setDelay(_tm.total*2+_shapeId*_tm.delay*0.5f);

				//dispose用に登録
				_shapes.Add(_bg);
				_shapes.Add(_up);
			}
		}

		/// <summary>
		/// Moves 0.5 units along local -x per call, not scaled by Time.deltaTime, so the speed
		/// follows the frame rate.
		/// </summary>
		public override void Update()
		{
			float _sq=-0.5f;
			_container.transform.Translate(_sq,0,0);
			_frontContainer.transform.Translate(_sq,0,0);
		}


		/// <summary>
		/// Releases every letter of every copy, then the bands, then destroys both extra
		/// containers; duplicate rows are only dropped from the list.
		/// </summary>
		public override void Dispose()
		{
			if(_parts!=null){
				foreach(List<HpyMotionCCharacter> _a in _parts){
					foreach(HpyMotionCCharacter _b in _a){
						_b.Dispose();
					}
				}
				_parts=null;
			}

			if(_shapes!=null){
				foreach(HpyShapeBox _a in _shapes){
					_a.Dispose();
				}
				_shapes=null;
			}

			if (_backContainer != null)
			{
				UnityEngine.Object.Destroy(_backContainer);
				_backContainer = null;
			}
			if (_frontContainer != null)
			{
				UnityEngine.Object.Destroy(_frontContainer);
				_frontContainer = null;
			}

			_duplicateText = null;

			base.Dispose ();
		}
	}
}
