// Stand-in for LeanTween (tweening library, global namespace): LeanTween, LTDescr and LeanTweenType.
// Tweens advance once a frame by Time.deltaTime from a hidden MonoBehaviour, after their delay, through the
// chosen ease (or an AnimationCurve). A tween whose GameObject has been destroyed stops without callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This stub has no setLoopType, so once, clamp and pingPong are never read as loop types, and
/// passed to setEase they fall through to linear in Ease.
/// </summary>
public enum LeanTweenType
{
	notUsed, linear, easeOutQuad, easeInQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
	easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint, easeInSine,
	easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo, easeInCirc, easeOutCirc,
	easeInOutCirc, easeInBounce, easeOutBounce, easeInOutBounce, easeInBack, easeOutBack, easeInOutBack,
	easeInElastic, easeOutElastic, easeInOutElastic, easeSpring, easeShake, punch, once, clamp, pingPong,
	animationCurve
}

public class LTDescr
{
	static int s_nextId;

	internal GameObject m_Target;
	internal bool m_HasTarget, m_Done, m_Started;
	internal float m_Time, m_Delay, m_Passed;
	// The start value is read when the delay ends (transform tweens start from where the object is then).
	internal Func<Vector4> m_From;
	internal Vector4 m_Start, m_To;
	internal Action<Vector4> m_Apply;
	internal bool m_Scalar;
	LeanTweenType _ease = LeanTweenType.linear;
	AnimationCurve _curve;
	float _overshoot = 1f, _period = 0.3f;
	bool _destroyOnComplete;
	Action _onStart, _onComplete;
	Action<float> _onUpdate;
	Action<Color> _onUpdateColor;
	Action<Vector2> _onUpdateVector2;
	Action<Vector3> _onUpdateVector3;

	internal LTDescr()
	{
		// The id is a plain running count from 1 that is never reused, unlike LeanTween, which
		// builds it from a pooled slot index and a reuse counter.
		id = ++s_nextId;
	}

	/// <summary>Unique for every tween made; accepted by LeanTween.isTweening and LeanTween.cancel.</summary>
	public int id { get; private set; }

	public LTDescr setEase(LeanTweenType easeType)
	{
		_ease = easeType;
		_curve = null;
		return this;
	}

	public LTDescr setEase(AnimationCurve easeCurve)
	{
		_curve = easeCurve;
		return this;
	}

	public LTDescr setDelay(float delay)
	{
		m_Delay = delay;
		return this;
	}

	public LTDescr setTime(float time)
	{
		m_Time = time;
		return this;
	}

	public LTDescr setOvershoot(float overshoot)
	{
		_overshoot = overshoot;
		return this;
	}

	public LTDescr setPeriod(float period)
	{
		_period = period;
		return this;
	}

	public LTDescr setDestroyOnComplete(bool doesDestroy)
	{
		_destroyOnComplete = doesDestroy;
		return this;
	}

	public LTDescr setOnStart(Action onStart)
	{
		_onStart = onStart;
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		_onComplete = onComplete;
		return this;
	}

	public LTDescr setOnUpdate(Action<float> onUpdate)
	{
		_onUpdate = onUpdate;
		return this;
	}

	public LTDescr setOnUpdate(Action<Color> onUpdate)
	{
		_onUpdateColor = onUpdate;
		return this;
	}

	public LTDescr setOnUpdate(Action<Vector2> onUpdate)
	{
		_onUpdateVector2 = onUpdate;
		return this;
	}

	public LTDescr setOnUpdateVector2(Action<Vector2> onUpdate) => setOnUpdate(onUpdate);

	public LTDescr setOnUpdateVector3(Action<Vector3> onUpdate)
	{
		_onUpdateVector3 = onUpdate;
		return this;
	}

	internal void Complete(bool callOnComplete)
	{
		m_Done = true;
		if (callOnComplete)
			_onComplete?.Invoke();
	}

	/// <summary>One frame: counts the delay down, then moves the eased value; sets m_Done once finished.</summary>
	internal void Tick(float dt)
	{
		if (m_HasTarget && m_Target == null)
		{
			m_Done = true;
			return;
		}
		if (!m_Started)
		{
			m_Delay -= dt;
			if (m_Delay > 0f)
				return;
			dt = -m_Delay;
			m_Started = true;
			m_Start = m_From != null ? m_From() : m_Start;
			_onStart?.Invoke();
			if (m_Done)
				return;
		}
		m_Passed += dt;
		float ratio = m_Time <= 0f ? 1f : Mathf.Min(m_Passed / m_Time, 1f);
		float k = _curve != null ? _curve.Evaluate(ratio) : Ease(_ease, ratio, _overshoot, _period);
		var a = m_Start;
		var v = new Vector4(a.x + (m_To.x - a.x) * k, a.y + (m_To.y - a.y) * k, a.z + (m_To.z - a.z) * k, a.w + (m_To.w - a.w) * k);
		m_Apply?.Invoke(v);
		_onUpdate?.Invoke(m_Scalar ? v.x : k);
		_onUpdateColor?.Invoke(v);
		_onUpdateVector2?.Invoke(new Vector2(v.x, v.y));
		_onUpdateVector3?.Invoke(v);
		if (ratio < 1f || m_Done)
			return;
		Complete(true);
		if (_destroyOnComplete && m_Target != null)
			UnityEngine.Object.Destroy(m_Target);
	}

	#region Eases

	// Progress 0..1 in, eased progress out (back, elastic and spring overshoot, punch and shake return to 0).
	static float Ease(LeanTweenType type, float t, float overshoot, float period)
	{
		const float pi = Mathf.PI;
		switch (type)
		{
			case LeanTweenType.easeInQuad: return t * t;
			case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
			case LeanTweenType.easeInOutQuad: return InOut(t, x => x * x);
			case LeanTweenType.easeInCubic: return t * t * t;
			case LeanTweenType.easeOutCubic: return Out(t, x => x * x * x);
			case LeanTweenType.easeInOutCubic: return InOut(t, x => x * x * x);
			case LeanTweenType.easeInQuart: return Mathf.Pow(t, 4f);
			case LeanTweenType.easeOutQuart: return Out(t, x => Mathf.Pow(x, 4f));
			case LeanTweenType.easeInOutQuart: return InOut(t, x => Mathf.Pow(x, 4f));
			case LeanTweenType.easeInQuint: return Mathf.Pow(t, 5f);
			case LeanTweenType.easeOutQuint: return Out(t, x => Mathf.Pow(x, 5f));
			case LeanTweenType.easeInOutQuint: return InOut(t, x => Mathf.Pow(x, 5f));
			case LeanTweenType.easeInSine: return 1f - Mathf.Cos(t * pi / 2f);
			case LeanTweenType.easeOutSine: return Mathf.Sin(t * pi / 2f);
			case LeanTweenType.easeInOutSine: return (1f - Mathf.Cos(t * pi)) / 2f;
			case LeanTweenType.easeInExpo: return ExpoIn(t);
			case LeanTweenType.easeOutExpo: return Out(t, ExpoIn);
			case LeanTweenType.easeInOutExpo: return InOut(t, ExpoIn);
			case LeanTweenType.easeInCirc: return CircIn(t);
			case LeanTweenType.easeOutCirc: return Out(t, CircIn);
			case LeanTweenType.easeInOutCirc: return InOut(t, CircIn);
			case LeanTweenType.easeInBounce: return 1f - BounceOut(1f - t);
			case LeanTweenType.easeOutBounce: return BounceOut(t);
			case LeanTweenType.easeInOutBounce: return InOut(t, x => 1f - BounceOut(1f - x));
			case LeanTweenType.easeInBack: return BackIn(t, overshoot);
			case LeanTweenType.easeOutBack: return Out(t, x => BackIn(x, overshoot));
			case LeanTweenType.easeInOutBack: return InOut(t, x => BackIn(x, overshoot * 1.525f));
			case LeanTweenType.easeInElastic: return ElasticIn(t, overshoot, period);
			case LeanTweenType.easeOutElastic: return Out(t, x => ElasticIn(x, overshoot, period));
			case LeanTweenType.easeInOutElastic: return InOut(t, x => ElasticIn(x, overshoot, period));
			// easeSpring, punch and easeShake are simple formulas in this stub, while LeanTween
			// uses its own spring formula and built-in AnimationCurves for punch and shake, so
			// their shapes differ.
			case LeanTweenType.easeSpring: return t >= 1f ? 1f : 1f - Mathf.Exp(-6f * t) * Mathf.Cos(2.5f * pi * t) * (1f - t);
			case LeanTweenType.punch: return Mathf.Sin(t * pi * 3f) * (1f - t);
			case LeanTweenType.easeShake: return Mathf.Sin(t * pi * 8f) * (1f - t);
			default: return t;
		}
	}

	static float Out(float t, Func<float, float> easeIn) => 1f - easeIn(1f - t);

	static float InOut(float t, Func<float, float> easeIn) => t < 0.5f ? easeIn(t * 2f) / 2f : 1f - easeIn((1f - t) * 2f) / 2f;

	static float ExpoIn(float t) => t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));

	static float CircIn(float t) => 1f - Mathf.Sqrt(Mathf.Max(0f, 1f - t * t));

	static float BackIn(float t, float overshoot)
	{
		float s = 1.70158f * overshoot;
		return t * t * ((s + 1f) * t - s);
	}

	static float ElasticIn(float t, float amplitude, float period)
	{
		if (t <= 0f || t >= 1f)
			return t <= 0f ? 0f : 1f;
		float a = Mathf.Max(amplitude, 1f);
		float s = period / (2f * Mathf.PI) * Mathf.Asin(1f / a);
		return -a * Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1f - s) * 2f * Mathf.PI / period);
	}

	static float BounceOut(float t)
	{
		const float n = 7.5625f, d = 2.75f;
		if (t < 1f / d)
			return n * t * t;
		if (t < 2f / d)
			return n * (t -= 1.5f / d) * t + 0.75f;
		if (t < 2.5f / d)
			return n * (t -= 2.25f / d) * t + 0.9375f;
		return n * (t -= 2.625f / d) * t + 0.984375f;
	}

	#endregion
}

public static class LeanTween
{
	// Runs every live tween once per frame.
	sealed class Runner : MonoBehaviour
	{
		void Update()
		{
			float dt = Time.deltaTime;
			foreach (var tween in s_tweens.ToArray())
			{
				if (tween.m_Done)
					continue;
				try
				{
					tween.Tick(dt);
				}
				catch (Exception e)
				{
					tween.m_Done = true;
					Debug.LogException(e);
				}
			}
			s_tweens.RemoveAll(t => t.m_Done);
		}
	}

	/// <summary>
	/// The list has no cap on live tweens, unlike LeanTween, which holds 400 by default unless
	/// LeanTween.init sets another maximum.
	/// </summary>
	static readonly List<LTDescr> s_tweens = new List<LTDescr>();
	static Runner s_runner;

	static LTDescr Add(GameObject target, float time, Func<Vector4> from, Vector4 to, Action<Vector4> apply, bool scalar)
	{
		if (s_runner == null)
		{
			// A new world (first use, or the engine was reset): tweens from before it are gone with their objects.
			s_tweens.Clear();
			// LeanTween keeps its ~LeanTween object across scene loads with DontDestroyOnLoad, but
			// this runner is an ordinary scene object. A scene load therefore destroys it, tweens
			// stop advancing, and the next Add clears them.
			var go = new GameObject("~LeanTween");
			s_runner = go.AddComponent<Runner>();
		}
		var d = new LTDescr { m_Target = target, m_HasTarget = (object)target != null, m_Time = time, m_From = from, m_To = to, m_Apply = apply, m_Scalar = scalar };
		s_tweens.Add(d);
		return d;
	}

	static LTDescr Value(GameObject go, Vector4 from, Vector4 to, float time, bool scalar)
	{
		var d = Add(go, time, null, to, null, scalar);
		d.m_Start = from;
		return d;
	}

	static LTDescr Axis(GameObject go, float to, float time, Func<Transform, Vector3> get, Action<Transform, Vector3> set, int axis)
	{
		var t = go.transform;
		return Add(go, time, () => new Vector4(get(t)[axis], 0f, 0f, 0f), new Vector4(to, 0f, 0f, 0f), v =>
		{
			var p = get(t);
			p[axis] = v.x;
			set(t, p);
		}, true);
	}

	static LTDescr Vector(GameObject go, Vector3 to, float time, Func<Transform, Vector3> get, Action<Transform, Vector3> set)
	{
		var t = go.transform;
		return Add(go, time, () => get(t), to, v => set(t, v), false);
	}

	static Vector3 LocalPosition(Transform t) => t.localPosition;
	static void LocalPosition(Transform t, Vector3 v) => t.localPosition = v;
	static Vector3 Position(Transform t) => t.position;
	static void Position(Transform t, Vector3 v) => t.position = v;
	static Vector3 Scale(Transform t) => t.localScale;
	static void Scale(Transform t, Vector3 v) => t.localScale = v;
	static Vector3 LocalEuler(Transform t) => t.localEulerAngles;
	static void LocalEuler(Transform t, Vector3 v) => t.localEulerAngles = v;
	static Vector3 Euler(Transform t) => t.eulerAngles;
	static void Euler(Transform t, Vector3 v) => t.eulerAngles = v;

	public static LTDescr value(GameObject gameObject, float from, float to, float time) => Value(gameObject, new Vector4(from, 0f, 0f, 0f), new Vector4(to, 0f, 0f, 0f), time, true);
	public static LTDescr value(GameObject gameObject, Color from, Color to, float time) => Value(gameObject, from, to, time, false);
	public static LTDescr value(GameObject gameObject, Vector2 from, Vector2 to, float time) => Value(gameObject, from, to, time, false);
	public static LTDescr value(GameObject gameObject, Vector3 from, Vector3 to, float time) => Value(gameObject, from, to, time, false);

	public static LTDescr move(GameObject gameObject, Vector3 to, float time) => Vector(gameObject, to, time, Position, Position);
	public static LTDescr moveX(GameObject gameObject, float to, float time) => Axis(gameObject, to, time, Position, Position, 0);
	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) => Vector(gameObject, to, time, LocalPosition, LocalPosition);
	public static LTDescr moveLocalX(GameObject gameObject, float to, float time) => Axis(gameObject, to, time, LocalPosition, LocalPosition, 0);
	public static LTDescr moveLocalY(GameObject gameObject, float to, float time) => Axis(gameObject, to, time, LocalPosition, LocalPosition, 1);
	public static LTDescr moveLocalZ(GameObject gameObject, float to, float time) => Axis(gameObject, to, time, LocalPosition, LocalPosition, 2);
	public static LTDescr scale(GameObject gameObject, Vector3 to, float time) => Vector(gameObject, to, time, Scale, Scale);
	public static LTDescr scaleX(GameObject gameObject, float to, float time) => Axis(gameObject, to, time, Scale, Scale, 0);
	public static LTDescr scaleY(GameObject gameObject, float to, float time) => Axis(gameObject, to, time, Scale, Scale, 1);
	public static LTDescr scaleZ(GameObject gameObject, float to, float time) => Axis(gameObject, to, time, Scale, Scale, 2);
	public static LTDescr rotate(GameObject gameObject, Vector3 to, float time) => Vector(gameObject, to, time, Euler, Euler);
	public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) => Vector(gameObject, to, time, LocalEuler, LocalEuler);
	public static LTDescr rotateX(GameObject gameObject, float to, float time) => Axis(gameObject, to, time, LocalEuler, LocalEuler, 0);
	public static LTDescr rotateY(GameObject gameObject, float to, float time) => Axis(gameObject, to, time, LocalEuler, LocalEuler, 1);
	public static LTDescr rotateZ(GameObject gameObject, float to, float time) => Axis(gameObject, to, time, LocalEuler, LocalEuler, 2);

	public static LTDescr delayedCall(float delayTime, Action callback) => delayedCall(null, delayTime, callback);

	public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback) => Add(gameObject, delayTime, null, Vector4.zero, null, true).setOnComplete(callback);

	/// <summary>Stops the object's tweens; their onComplete runs only when callOnComplete is true.</summary>
	public static void cancel(GameObject gameObject) => cancel(gameObject, false);

	public static void cancel(GameObject gameObject, bool callOnComplete)
	{
		foreach (var t in s_tweens.ToArray())
			if (!t.m_Done && (object)t.m_Target == gameObject && (object)gameObject != null)
				t.Complete(callOnComplete);
	}

	public static void cancel(GameObject gameObject, int uniqueId)
	{
		foreach (var t in s_tweens)
			if (!t.m_Done && t.id == uniqueId && (object)t.m_Target == gameObject)
				t.Complete(false);
	}

	public static bool isTweening(int uniqueId) => s_tweens.Exists(t => t.id == uniqueId && !t.m_Done && !(t.m_HasTarget && t.m_Target == null));
}
