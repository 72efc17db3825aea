// Part of the Unity engine stand-in: yield instructions for coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>Resumes in the next frame (the stand-in has no separate physics step).</summary>
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	/// <summary>Keeps the coroutine waiting (one frame at a time) while keepWaiting is true.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	/// <summary>Base of asynchronous operations; a coroutine that yields one resumes once isDone is true.</summary>
	public class AsyncOperation : YieldInstruction
	{
		Action<AsyncOperation> m_Completed;
		bool m_Fired;
		internal bool m_Done;

		public AsyncOperation() { PlayerLoop.Track(this); }

		public virtual bool isDone { get { return m_Done; } }
		public virtual float progress { get { return isDone ? 1f : 0f; } }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;

		/// <summary>Called in the frame the operation is seen done (at once when added after that).</summary>
		public event Action<AsyncOperation> completed
		{
			add { if (m_Fired) value(this); else m_Completed += value; }
			remove { m_Completed -= value; }
		}
		internal void FireCompleted()
		{
			if (m_Fired) return;
			m_Fired = true;
			var c = m_Completed;
			m_Completed = null;
			if (c != null)
				try { c(this); } catch (Exception ex) { Debug.LogException(ex); }
		}
	}
}
