// Stand-in for the Unity engine (not the engine): the frame loop, messages, scenes and the host API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>The host's part: runs frames of game time, clears the world, pauses the application.</summary>
	public static class EnginePlayer
	{
		/// <summary>
		/// One frame: time advances, a pending scene load happens, Start for new behaviours, Update,
		/// coroutines, invokes, end-of-frame waits, then the destroys asked for during the frame.
		/// </summary>
		public static void RunFrame(float deltaTime)
		{
			if (World.inFrame)
			{
				throw new InvalidOperationException("RunFrame called from inside a frame.");
			}
			World.frame++;
			World.time += deltaTime;
			Time.deltaTime = deltaTime;
			World.inFrame = true;
			try
			{
				World.LoadPendingScene();
				foreach (MonoBehaviour b in World.behaviours.ToArray())
				{
					if (!b.started && b.onEnabled && !b.destroyed && World.IsLive(b.go))
					{
						b.started = true;
						IEnumerator routine = World.Send(b, "Start", null) as IEnumerator;
						if (routine != null && !b.destroyed)
						{
							b.StartCoroutine(routine);
						}
					}
				}
				foreach (MonoBehaviour b in World.behaviours.ToArray())
				{
					if (b.started && b.onEnabled && !b.destroyed && World.IsLive(b.go))
					{
						World.Send(b, "Update", null);
					}
				}
				World.RunCoroutines(false);
				World.RunInvokes();
				World.RunCoroutines(true);
				World.FlushDestroys();
			}
			finally
			{
				World.inFrame = false;
			}
		}

		/// <summary>Destroys every object (scene, kept and loaded resources), drops a pending scene load and the scene listeners, resets time and the scene name.</summary>
		public static void ClearWorld()
		{
			World.pendingScene = null;
			SceneManager.ClearListeners();
			foreach (GameObject go in World.gameObjects.ToArray())
			{
				if (!go.destroyed && go.rect.parentTransform == null)
				{
					World.DestroyNow(go);
				}
			}
			foreach (Object o in new List<Object>(Resources.cache.Values))
			{
				World.DestroyNow(o);
			}
			Resources.cache.Clear();
			World.gameObjects.Clear();
			World.behaviours.Clear();
			World.coroutines.Clear();
			World.invokes.Clear();
			World.pendingDestroys.Clear();
			World.time = 0;
			World.frame = 0;
			Time.deltaTime = 0f;
			World.activeScene = "";
		}

		/// <summary>Sends OnApplicationPause(paused) to the behaviours of active scene objects.</summary>
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in World.behaviours.ToArray())
			{
				if (b.awoken && !b.destroyed && World.IsLive(b.go))
				{
					World.Send(b, "OnApplicationPause", new object[] { paused });
				}
			}
		}
	}

	/// <summary>The engine's state and the bookkeeping shared by the stand-in's types.</summary>
	internal static class World
	{
		internal sealed class InvokeCall
		{
			public MonoBehaviour owner;
			public MethodInfo method;
			public double next;
			public float rate;
		}

		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<InvokeCall> invokes = new List<InvokeCall>();
		internal static readonly Queue<Object> pendingDestroys = new Queue<Object>();
		internal static bool inFrame;
		internal static int frame;
		internal static double time;
		internal static string pendingScene;
		internal static string activeScene = "";

		private static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

		/// <summary>In the scene, active in the hierarchy, not destroyed and not being put together.</summary>
		internal static bool IsLive(GameObject go)
		{
			if (go.destroyed || !go.inScene)
			{
				return false;
			}
			for (Transform t = go.rect; t != null; t = t.parentTransform)
			{
				if (!t.go.activeFlag || t.go.building > 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>The most derived instance method of that name and parameters, public or not.</summary>
		internal static MethodInfo FindMethod(Type type, string name, Type[] parameters)
		{
			string key = type.FullName + ":" + name + ":" + parameters.Length;
			MethodInfo found;
			if (s_methods.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
				if (found != null)
				{
					break;
				}
			}
			s_methods[key] = found;
			return found;
		}

		/// <summary>Calls a message if the object's class has it; an exception is logged and swallowed.</summary>
		internal static object Send(Object target, string message, object[] args)
		{
			Type[] types = args == null ? Type.EmptyTypes : new[] { typeof(bool) };
			MethodInfo method = FindMethod(target.GetType(), message, types);
			return method == null ? null : Call(target, method, args);
		}

		internal static object Call(Object target, MethodInfo method, object[] args)
		{
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError((e.InnerException ?? e).ToString());
			}
			return null;
		}

		/// <summary>Brings the messages of an object and its children in line with its state (children first).</summary>
		internal static void Refresh(GameObject go)
		{
			if (go.destroyed)
			{
				return;
			}
			foreach (Transform child in go.rect.children.ToArray())
			{
				Refresh(child.go);
			}
			foreach (Component c in go.components.ToArray())
			{
				RefreshComponent(c);
			}
		}

		/// <summary>Awake once live; OnEnable when live and enabled; OnDisable when that ends; routines stop with the object.</summary>
		internal static void RefreshComponent(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || b.destroyed || b.constructing)
			{
				return;
			}
			if (!b.awoken && IsLive(b.go))
			{
				b.awoken = true;
				Send(b, "Awake", null);
			}
			bool live = !b.destroyed && IsLive(b.go);
			if (!live)
			{
				StopCoroutines(b);
			}
			bool shouldBeEnabled = live && b.awoken && b.enabledFlag;
			if (shouldBeEnabled && !b.onEnabled)
			{
				b.onEnabled = true;
				Send(b, "OnEnable", null);
			}
			else if (!shouldBeEnabled && b.onEnabled)
			{
				b.onEnabled = false;
				Send(b, "OnDisable", null);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in coroutines)
			{
				if (ReferenceEquals(co.owner, owner))
				{
					co.done = true;
				}
			}
		}

		internal static void RunCoroutines(bool endOfFrame)
		{
			coroutines.RemoveAll(co => co.done);
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (!co.done && co.Ready(endOfFrame))
				{
					co.Step();
				}
			}
		}

		internal static void RunInvokes()
		{
			foreach (InvokeCall call in invokes.ToArray())
			{
				if (call.owner.destroyed || !invokes.Contains(call))
				{
					RemoveRef(invokes, call);
					continue;
				}
				if (time + 1e-6 >= call.next)
				{
					if (call.rate > 0f)
					{
						call.next += call.rate;
					}
					else
					{
						RemoveRef(invokes, call);
					}
					Call(call.owner, call.method, null);
				}
			}
		}

		internal static void Destroy(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed || obj.destroyPending)
			{
				return;
			}
			if (inFrame)
			{
				obj.destroyPending = true;
				pendingDestroys.Enqueue(obj);
			}
			else
			{
				DestroyNow(obj);
			}
		}

		internal static void FlushDestroys()
		{
			while (pendingDestroys.Count > 0)
			{
				DestroyNow(pendingDestroys.Dequeue());
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				List<GameObject> all = new List<GameObject>();
				Collect(go, all);
				foreach (GameObject g in all)
				{
					foreach (Component c in g.components.ToArray())
					{
						Disable(c);
					}
				}
				foreach (GameObject g in all)
				{
					foreach (Component c in g.components.ToArray())
					{
						Finish(c);
					}
					g.destroyed = true;
					RemoveRef(gameObjects, g);
				}
				if (go.rect.parentTransform != null)
				{
					go.rect.parentTransform.RemoveChild(go.rect);
				}
				return;
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				if (comp is Transform)
				{
					Debug.LogError("Can't destroy Transform component of '" + comp.go.name + "'.");
					return;
				}
				Disable(comp);
				Finish(comp);
				RemoveRef(comp.go.components, comp);
				return;
			}
			if (obj is ScriptableObject)
			{
				Send(obj, "OnDisable", null);
				Send(obj, "OnDestroy", null);
			}
			obj.destroyed = true;
		}

		/// <summary>Removes by reference: destroyed objects compare equal to each other, as in Unity.</summary>
		internal static void RemoveRef<T>(List<T> list, T item) where T : class
		{
			int i = list.FindIndex(x => ReferenceEquals(x, item));
			if (i >= 0)
			{
				list.RemoveAt(i);
			}
		}

		private static void Collect(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform child in go.rect.children)
			{
				Collect(child.go, into);
			}
		}

		private static void Disable(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && !b.destroyed && b.onEnabled)
			{
				b.onEnabled = false;
				Send(b, "OnDisable", null);
			}
		}

		private static void Finish(Component c)
		{
			if (c.destroyed)
			{
				return;
			}
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				if (b.awoken)
				{
					Send(b, "OnDestroy", null);
				}
				StopCoroutines(b);
				invokes.RemoveAll(i => ReferenceEquals(i.owner, b));
				RemoveRef(behaviours, b);
			}
			c.destroyed = true;
		}

		internal static void LoadPendingScene()
		{
			if (pendingScene == null)
			{
				return;
			}
			string sceneName = pendingScene;
			pendingScene = null;
			foreach (GameObject go in gameObjects.ToArray())
			{
				if (!go.destroyed && go.inScene && !go.kept && go.rect.parentTransform == null)
				{
					DestroyNow(go);
				}
			}
			activeScene = sceneName;
			SceneManager.RaiseSceneLoaded(new Scene(sceneName));
		}

		/// <summary>Instantiate (of a GameObject or a component): a fresh object built from the original's recipe, placed, then woken up.</summary>
		internal static Object Clone(Object original, Transform parent, bool hasPosition, Vector3 position)
		{
			if (ReferenceEquals(original, null))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject ?? ((Component)original).go;
			GameObject go = new GameObject(source.name + "(Clone)", true, null);
			go.building = 1;
			go.activeFlag = source.activeFlag;
			go.layer = source.layer;
			go.rect.localScale = source.rect.localScale;
			if (parent != null)
			{
				go.rect.SetParent(parent, false);
				go.rect.localPosition = source.rect.localPosition;
			}
			else
			{
				go.rect.localPosition = source.rect.position;
			}
			if (hasPosition)
			{
				go.rect.position = position;
			}

			Object result = original is GameObject ? (Object)go : go.rect;
			Component sourceComponent = original as Component;
			for (int i = 0; i < source.recipe.Count; i++)
			{
				Component c = Builder.Attach(go, source.recipe[i].Key, source.recipe[i].Value);
				Builder.Fill(c, source.recipe[i].Value);
				if (sourceComponent != null && sourceComponent.recipeIndex == i)
				{
					result = c;
				}
			}
			go.building = 0;
			Refresh(go);
			return result;
		}
	}

	public static class Time
	{
		public static float time
		{
			get { return (float)World.time; }
		}

		public static float deltaTime { get; internal set; }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single
	}

	public struct Scene
	{
		internal Scene(string name)
		{
			this.name = name;
		}

		public string name { get; private set; }
	}

	public static class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>Takes effect at the start of the next frame: scene objects not kept are destroyed, then sceneLoaded is raised.</summary>
		public static void LoadScene(string sceneName)
		{
			World.pendingScene = sceneName;
		}

		public static Scene GetActiveScene()
		{
			return new Scene(World.activeScene);
		}

		internal static void ClearListeners()
		{
			sceneLoaded = null;
		}

		/// <summary>One call of the listeners, as in Unity: an exception is logged and the listeners after the one that threw are not called.</summary>
		internal static void RaiseSceneLoaded(Scene scene)
		{
			try
			{
				if (sceneLoaded != null)
				{
					sceneLoaded(scene, LoadSceneMode.Single);
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
			}
		}
	}
}
