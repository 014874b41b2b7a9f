/*
 * Animates one letter: Start nudges it left by 1% of the screen width, hides it, and tweens it
 * back, delayed by the word delay plus its index times the stagger. It becomes visible when the
 * tween starts, and Dispose cancels its tweens.
 */
using UnityEngine;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
	internal class HpyMotionBCharacter
	{
		private int _charaId;
		private LyricTextMeshElement _mesh=null;
		private Happy _hpy=null;

		private int _total;
		private float _delay;

		public HpyMotionBCharacter(int charaId,LyricTextMeshElement mesh,Happy hpy,int total,float delay)
		{
			_charaId=charaId;
			_mesh=mesh;
			_hpy=hpy;

			_total=total;
			_delay=delay;
		}

		public void Dispose()
		{
			if(_mesh!=null){
				LeanTween.cancel(_mesh.gameObject);
				_mesh=null;
			}

			_hpy=null;
		}

		public void Start(){

			Vector3 _pos=_mesh.transform.localPosition;
			_mesh.transform.localPosition = new Vector3(_pos.x-HpyUtil.ScreenSize().x*0.01f,_pos.y,_pos.z);

			var _tm=new HpyMotionTime(_hpy.WordTime()*0.5f,0.8f,_total);

			_mesh.Alpha=0;
			LeanTween.moveLocal(_mesh.gameObject,_pos,_tm.anm).setEase(LeanTweenType.easeOutExpo).setDelay(_delay+_charaId*_tm.delay).setOnStart(OnStartAnimation);
		}

		private void OnStartAnimation()
		{
			_mesh.Alpha=1;
		}
	}
}
