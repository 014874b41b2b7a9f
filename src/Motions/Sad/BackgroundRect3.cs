using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{

	/// <summary>
	/// A full-screen fill in this shape's colour made of three horizontal bands, this shape being
	/// the middle one. It covers the screen from the start; AnimateIn and AnimateOut widen and
	/// narrow the bands one after another.
	/// </summary>
	internal class BackgroundRect3 : Shape
	{
		private Shape[] _bands;
		private float[] _widths = { 1, 1, 1 };


		void Awake()
		{
			_bands = new Shape[] {
				Shape.Create<Shape>(transform, default(Color)),
				this,
				Shape.Create<Shape>(transform, default(Color)),
			};
		}

		void Start()
		{
			float height = Screen.height / 3.0f;
			_bands[0].color = _bands[2].color = color;
			_bands[0].transform.localPosition = new Vector3(0, height, 0);
			_bands[2].transform.localPosition = new Vector3(0, -height, 0);
			needsRedraw = true;
		}

		void OnDestroy()
		{
			_bands = null;
		}

		void Update()
		{
			if (!needsRedraw) return;

			for (int i = 0; i < _bands.Length; i++)
			{
				_bands[i].DrawRect(Screen.width * _widths[i], Screen.height / 3.0f, 0, true);
			}

			needsRedraw = false;
		}

		/// <summary>
		/// Band i starts i × stagger later; the last one is full when duration ends.
		/// </summary>
		public void AnimateIn(float duration, float stagger)
		{
			Animate(duration, stagger, 0, 1);
		}

		public void AnimateOut(float duration, float stagger)
		{
			Animate(duration, stagger, 1, 0);
		}

		private void Animate(float duration, float stagger, float from, float to)
		{
			var time = Mathf.Max(0, duration - stagger * (_bands.Length - 1));
			for (int i = 0; i < _bands.Length; i++)
			{
				var index = i;
				_widths[i] = from;
				LeanTween.value(gameObject, from, to, time)
					.setDelay(stagger * i)
					.setEase(Param.EaseBasic)
					.setOnUpdate((float value) =>
					{
						_widths[index] = value;
						needsRedraw = true;
					});
			}
			needsRedraw = true;
		}

	} // class BackgroundRect3

} // namespace LyricSpeaker.Motions.Sad
