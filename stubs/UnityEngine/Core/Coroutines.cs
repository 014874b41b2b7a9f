// Stand-in for the Unity engine: yield instructions and Coroutine (stepped by EngineLoop).
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>
	/// Unlike Unity's, not an IEnumerator; EngineLoop reads keepWaiting itself.
	/// </summary>
	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait
		{
			None,
			Frame,
			Seconds,
			EndOfFrame,
			Custom,
			Child
		}

		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal bool m_Done;
		internal Wait m_Wait;
		internal int m_ReadyFrame;
		internal double m_ReadyTime;
		internal CustomYieldInstruction m_Custom;
		internal Coroutine m_Child;

		internal Coroutine()
		{
		}
	}
}
