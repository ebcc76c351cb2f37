// Stand-in for the Unity engine (not the engine): Behaviour, MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value)
				{
					return;
				}
				enabledFlag = value;
				World.RefreshComponent(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool onEnabled;
		internal bool started;

		/// <summary>Runs the routine at once up to its first yield; null (with an error) when the object is inactive.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Check();
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (!World.IsLive(go))
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(this, routine);
			World.coroutines.Add(co);
			co.Step();
			return co;
		}

		public void StopAllCoroutines()
		{
			World.StopCoroutines(this);
		}

		/// <summary>Calls the named method (any access, no parameters) after delay seconds of game time, then every rate seconds.</summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Check();
			MethodInfo method = World.FindMethod(GetType(), methodName, Type.EmptyTypes);
			if (method == null)
			{
				Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			World.invokes.Add(new World.InvokeCall { owner = this, method = method, next = World.time + time, rate = repeatRate });
		}

		public void CancelInvoke()
		{
			World.invokes.RemoveAll(i => ReferenceEquals(i.owner, this));
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>Waited on like a nested routine: checked at once, then once a frame until keepWaiting is false.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	/// <summary>A running routine. Nested IEnumerators run on its stack; other waits are checked by the frame loop.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { NextFrame, Seconds, EndOfFrame, Routine }

		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal Wait wait;
		internal int waitFrame;
		internal double waitUntil;
		internal Coroutine waitFor;
		/// <summary>Routines waiting on this one; they go on at once when it finishes.</summary>
		private List<Coroutine> m_waiters;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		/// <summary>True when the frame loop (at the given phase) may resume it.</summary>
		internal bool Ready(bool endOfFrame)
		{
			if (endOfFrame)
			{
				return wait == Wait.EndOfFrame;
			}
			if (wait == Wait.EndOfFrame || World.frame <= waitFrame)
			{
				return false;
			}
			switch (wait)
			{
				case Wait.Seconds:
					return World.time + 1e-6 >= waitUntil;
				case Wait.Routine:
					return waitFor == null || waitFor.done;
				default:
					return true;
			}
		}

		internal void Step()
		{
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogError(e.ToString());
					done = true;
					return;
				}
				if (done)
				{
					return;
				}
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0)
					{
						done = true;
						ResumeWaiters();
						return;
					}
					continue;
				}
				object current = top.Current;
				waitFrame = World.frame;
				if (current is IEnumerator)
				{
					stack.Push((IEnumerator)current);
					continue;
				}
				if (current is WaitForSeconds)
				{
					wait = Wait.Seconds;
					waitUntil = World.time + ((WaitForSeconds)current).seconds;
				}
				else if (current is WaitForEndOfFrame)
				{
					wait = Wait.EndOfFrame;
				}
				else if (current is Coroutine)
				{
					wait = Wait.Routine;
					waitFor = (Coroutine)current;
					if (waitFor.m_waiters == null)
					{
						waitFor.m_waiters = new List<Coroutine>();
					}
					waitFor.m_waiters.Add(this);
				}
				else
				{
					wait = Wait.NextFrame;
				}
				return;
			}
		}

		private void ResumeWaiters()
		{
			if (m_waiters == null)
			{
				return;
			}
			List<Coroutine> waiters = m_waiters;
			m_waiters = null;
			foreach (Coroutine waiter in waiters)
			{
				if (!waiter.done && waiter.wait == Wait.Routine && ReferenceEquals(waiter.waitFor, this))
				{
					waiter.Step();
				}
			}
		}
	}
}
