// Stand-in for the Unity engine (UnityEngine): objects, the GameObject tree, components and the
// MonoBehaviour messages, sent in the order Unity sends them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Models Unity's object lifetime. GameObjects register with EngineLoop when created, unless
	/// they are assets. A component added to a non-asset object is awoken at once if its object is
	/// active in the hierarchy. Activity changes and destruction go through EngineLoop: it records
	/// which behaviours were live before the change and sends OnDisable to those that stopped being
	/// live. A delayed Destroy waits in a queue until EndOfFrame finds its due time reached.
	/// </summary>
	public class Object
	{
		internal bool _destroyed;
		private string _objectName = "";

		public virtual string name
		{
			get { return _objectName; }
			set { _objectName = value; }
		}

		/// <summary>Destroys the object at the end of the frame.</summary>
		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		/// <summary>Destroys the object at the end of the first frame at least t seconds from now.</summary>
		public static void Destroy(Object obj, float t)
		{
			if ((object)obj == null || obj._destroyed)
				return;
			EngineLoop.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if ((object)obj == null || obj._destroyed)
				return;
			EngineLoop.DestroyNow(obj);
		}

		/// <summary>Keeps the object's root, with everything under it, through level loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
				go = ((Component)target).gameObject;
			if (go != null)
				go.transform.root.gameObject._keepOnLoad = true;
		}

		/// <summary>Clones a GameObject (a prefab or a scene object) with its components and children.</summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject;
			// Anything that is not a GameObject, a component included, throws here. Unity clones a
			// component by cloning its whole GameObject and returns the copied component.
			if (source == null)
				throw new ArgumentException("The thing you want to instantiate is null.");
			GameObject clone = source.CloneTree(null);
			clone.name = source.name + "(Clone)";
			clone.transform.position = position;
			clone.transform.localRotation = rotation;
			return clone;
		}

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a._destroyed;
			bool bNull = (object)b == null || b._destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Object && this == (Object)other;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _keepOnLoad;
		internal bool _isAsset;
		private readonly Transform _transform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			_isAsset = asset;
			_transform = new Transform();
			_transform.Attach(this);
			_components.Add(_transform);
			if (!asset)
				EngineLoop.Register(this);
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		public Animation animation { get { return GetComponent<Animation>(); } }

		internal bool activeSelf { get { return _activeSelf; } }

		internal bool activeInHierarchy
		{
			get
			{
				if (!_activeSelf)
					return false;
				Transform p = _transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		/// <summary>The Unity 4 flag: reads whether the object is active in the hierarchy, sets it like SetActive.</summary>
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			EngineLoop.ChangeActivity(this, delegate { _activeSelf = value; });
		}

		public void SetActiveRecursively(bool state)
		{
			EngineLoop.ChangeActivity(this, delegate { SetSelfRecursively(state); });
		}

		private void SetSelfRecursively(bool state)
		{
			_activeSelf = state;
			foreach (Transform child in _transform._children)
				child.gameObject.SetSelfRecursively(state);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>The Unity 4 form that names the component's class.</summary>
		public Component AddComponent(string className)
		{
			Type type = Assembly.GetExecutingAssembly().GetType(className);
			if (type == null || !typeof(Component).IsAssignableFrom(type))
			{
				Debug.LogError("AddComponent: no component class named '" + className + "'");
				return null;
			}
			return AddComponent(type);
		}

		internal Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.Attach(this);
			_components.Add(c);
			if (!_isAsset)
				EngineLoop.Added(c);
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in _components)
			{
				if (!c._destroyed && type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> found = new List<T>();
			CollectInChildren(found);
			return found.ToArray();
		}

		private void CollectInChildren<T>(List<T> found) where T : Component
		{
			if (!activeInHierarchy)
				return;
			foreach (Component c in _components)
			{
				if (!c._destroyed && c is T)
					found.Add((T)c);
			}
			foreach (Transform child in _transform._children)
				child.gameObject.CollectInChildren(found);
		}

		internal GameObject CloneTree(Transform parent)
		{
			GameObject clone = new GameObject(name, false);
			clone._activeSelf = _activeSelf;
			clone.transform.localPosition = _transform.localPosition;
			clone.transform.localScale = _transform.localScale;
			clone.transform.localRotation = _transform.localRotation;
			if (parent != null)
				clone.transform.SetParentKeepLocal(parent);
			foreach (Component c in _components)
			{
				if (c is Transform || c._destroyed)
					continue;
				Component copy = c.CloneFor(clone);
				clone._components.Add(copy);
				EngineLoop.Added(copy);
			}
			foreach (Transform child in _transform._children.ToArray())
				child.gameObject.CloneTree(clone.transform);
			return clone;
		}
	}

	public class Component : Object
	{
		private GameObject _gameObject;

		internal void Attach(GameObject go)
		{
			_gameObject = go;
		}

		/// <summary>A copy of this component for a clone of its object.</summary>
		internal virtual Component CloneFor(GameObject go)
		{
			Component copy = (Component)MemberwiseClone();
			copy._destroyed = false;
			copy.Attach(go);
			return copy;
		}

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject.transform; } }
		public Animation animation { get { return _gameObject.GetComponent<Animation>(); } }
		public Renderer renderer { get { return _gameObject.GetComponent<Renderer>(); } }

		public override string name
		{
			get { return _gameObject.name; }
			set { _gameObject.name = value; }
		}

		public T GetComponent<T>() where T : Component
		{
			return _gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		internal bool _awoken;
		internal bool _started;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
					return;
				bool wasLive = IsLive;
				_enabled = value;
				// OnEnable is never sent when a behaviour becomes live again, here or in
				// EngineLoop.ChangeActivity. Unity sends OnEnable after Awake and on each
				// re-enable.
				if (wasLive && !IsLive)
					EngineLoop.Send(this, "OnDisable");
			}
		}

		internal bool IsLive
		{
			get { return !_destroyed && _awoken && _enabled && gameObject.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public bool useGUILayout { get; set; }
	}

	public class Transform : Component
	{
		internal readonly List<Transform> _children = new List<Transform>();
		private Transform _parent;
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		/// <summary>Setting the parent keeps the world position, as in Unity.</summary>
		public Transform parent
		{
			get { return _parent; }
			set
			{
				Vector3 world = position;
				EngineLoop.ChangeActivity(gameObject, delegate { SetParentKeepLocal(value); });
				// Only the world position is kept. Unity keeps the world rotation and scale as
				// well.
				position = world;
			}
		}

		internal void SetParentKeepLocal(Transform value)
		{
			if (_parent != null)
				_parent._children.Remove(this);
			_parent = value;
			if (_parent != null)
				_parent._children.Add(this);
		}

		internal Vector3 lossyScale
		{
			get
			{
				if (_parent == null)
					return localScale;
				Vector3 p = _parent.lossyScale;
				return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
			}
		}

		public Vector3 position
		{
			get
			{
				if (_parent == null)
					return localPosition;
				Vector3 s = _parent.lossyScale;
				Vector3 p = _parent.position;
				// Parent rotation is ignored: the local position is scaled per axis and added to
				// the parent's position. For example, a parent at (10,0,0) with scale (2,2,2) and
				// a local position of (1,0,0) gives (12,0,0). Unity also rotates this offset by
				// the parent's rotation.
				return new Vector3(p.x + localPosition.x * s.x, p.y + localPosition.y * s.y, p.z + localPosition.z * s.z);
			}
			set
			{
				if (_parent == null)
				{
					localPosition = value;
					return;
				}
				Vector3 s = _parent.lossyScale;
				Vector3 p = _parent.position;
				localPosition = new Vector3(Divide(value.x - p.x, s.x), Divide(value.y - p.y, s.y), Divide(value.z - p.z, s.z));
			}
		}

		private static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		public Transform root
		{
			get { return _parent == null ? this : _parent.root; }
		}

		public int GetChildCount()
		{
			return _children.Count;
		}

		public Transform GetChild(int index)
		{
			return _children[index];
		}

		public Transform FindChild(string childName)
		{
			// Only direct children are matched, by exact name. Unity's lookup also accepts a
			// slash-separated path to deeper descendants.
			foreach (Transform child in _children)
			{
				if (child.gameObject.name == childName)
					return child;
			}
			return null;
		}
	}

	/// <summary>
	/// The engine's bookkeeping: the scene's objects, the behaviours in the order they were added,
	/// their messages, and what is destroyed at the end of the frame.
	/// </summary>
	internal static class EngineLoop
	{
		internal static readonly List<GameObject> _objects = new List<GameObject>();
		internal static readonly List<Behaviour> _behaviours = new List<Behaviour>();
		private static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

		internal static void Register(GameObject go)
		{
			_objects.Add(go);
		}

		internal static void Added(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null)
				return;
			_behaviours.Add(b);
			if (b.gameObject.activeInHierarchy)
				Awake(b);
		}

		private static void Awake(Behaviour b)
		{
			if (b._awoken)
				return;
			b._awoken = true;
			Send(b, "Awake");
		}

		/// <summary>Applies a change to an object's activity and sends Awake or OnDisable where it changed.</summary>
		internal static void ChangeActivity(GameObject go, Action change)
		{
			List<Behaviour> before = new List<Behaviour>();
			CollectBehaviours(go, before);
			List<bool> live = before.ConvertAll(b => b.IsLive);
			change();
			for (int i = 0; i < before.Count; i++)
			{
				Behaviour b = before[i];
				if (live[i] && !b.IsLive)
					Send(b, "OnDisable");
			}
			List<Behaviour> after = new List<Behaviour>();
			CollectBehaviours(go, after);
			foreach (Behaviour b in after)
			{
				if (!b._awoken && !b._destroyed && b.gameObject.activeInHierarchy)
					Awake(b);
			}
		}

		private static void CollectBehaviours(GameObject go, List<Behaviour> list)
		{
			foreach (Component c in go._components)
			{
				if (c is Behaviour && !c._destroyed)
					list.Add((Behaviour)c);
			}
			foreach (Transform child in go.transform._children)
				CollectBehaviours(child.gameObject, list);
		}

		internal static MethodInfo FindMethod(Type type, string message)
		{
			string key = type.FullName + ":" + message;
			MethodInfo m;
			if (_methods.TryGetValue(key, out m))
				return m;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (candidate.Name == message && candidate.GetParameters().Length <= 1)
					{
						m = candidate;
						break;
					}
				}
				if (m != null)
					break;
			}
			_methods[key] = m;
			return m;
		}

		/// <summary>Sends a message to a behaviour. As in Unity, an exception is logged and the frame goes on.</summary>
		internal static void Send(Behaviour b, string message, params object[] args)
		{
			MethodInfo m = FindMethod(b.GetType(), message);
			if (m == null)
				return;
			try
			{
				m.Invoke(b, m.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		/// <summary>Destroys what is due at the end of a frame.</summary>
		internal static void EndOfFrame()
		{
			List<KeyValuePair<Object, float>> due = _destroyQueue.FindAll(p => p.Value <= Time.time);
			_destroyQueue.RemoveAll(p => p.Value <= Time.time);
			foreach (KeyValuePair<Object, float> p in due)
			{
				if (!p.Key._destroyed)
					DestroyNow(p.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyObject(go);
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform)
				{
					DestroyObject(c.gameObject);
					return;
				}
				DestroyComponent(c);
				return;
			}
			obj._destroyed = true;
		}

		private static void DestroyComponent(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b != null)
			{
				bool wasLive = b.IsLive;
				bool awoken = b._awoken;
				if (wasLive)
					Send(b, "OnDisable");
				if (awoken)
					Send(b, "OnDestroy");
				_behaviours.Remove(b);
			}
			c._destroyed = true;
			c.gameObject._components.Remove(c);
		}

		private static void DestroyObject(GameObject go)
		{
			if (go._destroyed)
				return;
			// The object is taken out of the hierarchy's activity first, as Unity does, then its
			// components and children go.
			List<Behaviour> behaviours = new List<Behaviour>();
			CollectBehaviours(go, behaviours);
			List<bool> live = behaviours.ConvertAll(b => b.IsLive);
			go._activeSelf = false;
			for (int i = 0; i < behaviours.Count; i++)
			{
				if (live[i])
					Send(behaviours[i], "OnDisable");
			}
			DestroyTree(go);
			if (go.transform.parent != null)
				go.transform.SetParentKeepLocal(null);
		}

		private static void DestroyTree(GameObject go)
		{
			foreach (Component c in go._components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b != null)
				{
					if (b._awoken)
						Send(b, "OnDestroy");
					_behaviours.Remove(b);
				}
				c._destroyed = true;
			}
			foreach (Transform child in go.transform._children.ToArray())
				DestroyTree(child.gameObject);
			go._destroyed = true;
			_objects.Remove(go);
		}

		/// <summary>Destroys every object that was not kept with DontDestroyOnLoad.</summary>
		internal static void ClearScene()
		{
			foreach (GameObject go in _objects.ToArray())
			{
				if (!go._destroyed && go.transform.parent == null && !go._keepOnLoad)
					DestroyObject(go);
			}
			_destroyQueue.RemoveAll(p => p.Key._destroyed);
		}
	}
}
