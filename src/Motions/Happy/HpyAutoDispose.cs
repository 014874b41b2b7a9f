/*
 * When its GameObject is destroyed, cancels that object's tweens and destroys its renderer
 * material, then cancels tweens on each direct child and destroys it.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Happy
{
	public class HpyAutoDispose: MonoBehaviour
	{
		public HpyAutoDispose ()
		{
		}

		void Start ()
		{

		}

		void OnDestroy ()
		{
			LeanTween.cancel(this.gameObject);

			MeshRenderer m = this.gameObject.GetComponent<MeshRenderer>();
			if (m != null && m.material != null) {
				GameObject.DestroyImmediate (m.material);
			}

			foreach (Transform c in this.transform) {
				LeanTween.cancel(c.gameObject);
				GameObject.Destroy (c.gameObject);
			}
		}
	}
}
