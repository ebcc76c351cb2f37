// Stand-in for the DOTween tweening library: not the library; a small tween runner on the engine's game time with the calls the game makes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>The easing curves the game asks for; OutQuad is the default.</summary>
	public enum Ease
	{
		OutQuad,
		InQuart,
		OutBack
	}

	/// <summary>
	/// Something that runs over game time and calls OnComplete when it ends. A tween is driven either by
	/// the hidden runner or by the sequence it was appended to.
	/// </summary>
	public abstract class Tween
	{
		internal Ease ease = Ease.OutQuad;
		internal TweenCallback onComplete;
		internal bool isPlaying = true;
		internal bool isKilled;
		internal bool inSequence;
		internal float createdAt;

		/// <summary>The transform the tween changes, or null when it changes none itself.</summary>
		internal virtual Transform Target
		{
			get { return null; }
		}

		/// <summary>
		/// Advances by dt seconds. Returns true when the tween is over: completed (then leftover is the
		/// unused part of dt) or dropped because its target was destroyed (then dropped is true).
		/// </summary>
		internal abstract bool Step(float dt, out float leftover, out bool dropped);

		internal void Complete()
		{
			if (onComplete != null)
			{
				onComplete();
			}
		}

		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
			case Ease.InQuart:
				return t * t * t * t;
			case Ease.OutBack:
				const float overshoot = 1.70158f;
				float u = t - 1f;
				return 1f + (overshoot + 1f) * u * u * u + overshoot * u * u;
			default:
				return 1f - (1f - t) * (1f - t);
			}
		}
	}

	/// <summary>A tween of one transform's scale or position.</summary>
	public class Tweener : Tween
	{
		readonly Transform target;
		readonly float duration;
		readonly Func<Transform, Vector3> read;
		readonly Action<Transform, Vector3> write;
		readonly Func<Vector3, float, Vector3> valueAt;
		readonly Func<Vector3, Vector3> end;
		bool started;
		float elapsed;
		Vector3 from;

		/// <param name="read">reads the value when the tween starts running</param>
		/// <param name="write">sets the value</param>
		/// <param name="valueAt">the value on the way, from the start value and the eased progress</param>
		/// <param name="end">the final value, from the start value</param>
		internal Tweener(Transform target, float duration, Func<Transform, Vector3> read, Action<Transform, Vector3> write,
			Func<Vector3, float, Vector3> valueAt, Func<Vector3, Vector3> end)
		{
			this.target = target;
			this.duration = duration;
			this.read = read;
			this.write = write;
			this.valueAt = valueAt;
			this.end = end;
		}

		internal override Transform Target
		{
			get { return target; }
		}

		internal override bool Step(float dt, out float leftover, out bool dropped)
		{
			leftover = 0f;
			dropped = false;
			if (target == null)
			{
				dropped = true;
				return true;
			}
			if (!started)
			{
				started = true;
				from = read(target);
			}
			elapsed += dt;
			if (duration > 0f && elapsed < duration)
			{
				write(target, valueAt(from, Evaluate(ease, elapsed / duration)));
				return false;
			}
			leftover = duration > 0f ? elapsed - duration : dt;
			write(target, end(from));
			Complete();
			return true;
		}
	}

	/// <summary>Tweens that run one after another once the sequence plays.</summary>
	public class Sequence : Tween
	{
		readonly List<Tween> items = new List<Tween>();
		int current;

		internal Sequence()
		{
			isPlaying = false;
		}

		public Sequence Append(Tween tween)
		{
			if (tween == null || tween.inSequence)
			{
				return this;
			}
			tween.inSequence = true;
			items.Add(tween);
			return this;
		}

		internal override bool Step(float dt, out float leftover, out bool dropped)
		{
			leftover = 0f;
			dropped = false;
			while (current < items.Count)
			{
				var item = items[current];
				float rest;
				if (!item.Step(dt, out rest, out dropped))
				{
					return false;
				}
				if (dropped)
				{
					return true;
				}
				dt = rest;
				current++;
			}
			leftover = dt;
			Complete();
			return true;
		}
	}

	public static class DOTween
	{
		/// <summary>An empty sequence; it starts once Play is called.</summary>
		public static Sequence Sequence()
		{
			var sequence = new Sequence();
			TweenRunner.Add(sequence);
			return sequence;
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T tween, Ease ease) where T : Tween
		{
			tween.ease = ease;
			return tween;
		}

		public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
		{
			tween.onComplete = action;
			return tween;
		}

		public static T Play<T>(this T tween) where T : Tween
		{
			tween.isPlaying = true;
			return tween;
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			var tween = new Tweener(target, duration, t => t.localScale, (t, v) => t.localScale = v,
				(from, p) => from + (endValue - from) * p, from => endValue);
			TweenRunner.Add(tween);
			return tween;
		}

		/// <summary>
		/// Moves the transform's position to endValue while it jumps numJumps times, each arc
		/// jumpPower high above the straight path.
		/// </summary>
		public static Tweener DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
		{
			int jumps = Math.Max(1, numJumps);
			var tween = new Tweener(target, duration, t => t.position, (t, v) => t.position = v,
				(from, p) =>
				{
					float phase = p * jumps;
					phase -= (float)Math.Floor(phase);
					return from + (endValue - from) * p + new Vector3(0f, 4f * jumpPower * phase * (1f - phase), 0f);
				},
				from => endValue);
			TweenRunner.Add(tween);
			return tween;
		}

		/// <summary>
		/// Shakes the scale around its current value by punch, vibrato times, dying out over the
		/// duration; elasticity (0..1) is how far it swings back past the start. Ends on the start scale.
		/// </summary>
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			float back = Math.Max(0f, Math.Min(1f, elasticity));
			var tween = new Tweener(target, duration, t => t.localScale, (t, v) => t.localScale = v,
				(from, p) =>
				{
					float swing = (float)Math.Sin(Math.PI * Math.Max(1, vibrato) * p);
					if (swing < 0f)
					{
						swing *= back;
					}
					return from + punch * (swing * (1f - p));
				},
				from => from);
			TweenRunner.Add(tween);
			return tween;
		}

		/// <summary>Stops the tweens running on this transform, without OnComplete. Returns how many.</summary>
		public static int DOKill(this Transform target)
		{
			return TweenRunner.Kill(target);
		}
	}

	/// <summary>
	/// The hidden behaviour that advances the tweens each frame by Time.deltaTime. It is made on demand
	/// and kept across scene loads; once the world is cleared, a new one starts with no tweens.
	/// </summary>
	internal class TweenRunner : MonoBehaviour
	{
		static TweenRunner instance;
		readonly List<Tween> tweens = new List<Tween>();

		static TweenRunner Instance
		{
			get
			{
				if (instance == null)
				{
					var go = new GameObject("[DOTween]");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<TweenRunner>();
				}
				return instance;
			}
		}

		internal static void Add(Tween tween)
		{
			tween.createdAt = Time.time;
			Instance.tweens.Add(tween);
		}

		internal static int Kill(Transform target)
		{
			if (instance == null)
			{
				return 0;
			}
			int count = 0;
			foreach (var tween in instance.tweens)
			{
				if (!tween.isKilled && !tween.inSequence && tween.Target == target)
				{
					tween.isKilled = true;
					count++;
				}
			}
			return count;
		}

		void Update()
		{
			float dt = Time.deltaTime;
			float now = Time.time;
			// A copy: OnComplete callbacks may start new tweens.
			foreach (var tween in tweens.ToArray())
			{
				if (tween.isKilled || tween.inSequence)
				{
					tweens.Remove(tween);
					continue;
				}
				// A tween starts on the frame after the one that made it, whatever order the
				// behaviours run in.
				if (!tween.isPlaying || tween.createdAt >= now)
				{
					continue;
				}
				float leftover;
				bool dropped;
				bool over;
				try
				{
					over = tween.Step(dt, out leftover, out dropped);
				}
				catch (Exception e)
				{
					Debug.LogError("DOTween stand-in: a tween failed: " + e);
					over = true;
				}
				if (over)
				{
					tweens.Remove(tween);
				}
			}
		}
	}
}
