// Stand-in for the Unity engine (not rebuilt): a plain in-memory scene and frame loop so the game's scripts run; no rendering, physics or assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
#pragma warning disable 660, 661
namespace UnityEngine;

public static class Engine
{
	public const float Delta = 1f / 60f;
	internal static List<GameObject> all = new();
	internal static List<Coroutine> cos = new();
	static readonly List<(int f, float t, Action a)> q = new();
	static readonly Ctx ctx = new();

	sealed class Ctx : SynchronizationContext
	{
		public override void Post(SendOrPostCallback d, object s) => At(Time.frameCount, 0, () => d(s));
		public override void Send(SendOrPostCallback d, object s) => d(s);
		public override SynchronizationContext CreateCopy() => this;
	}

	public static IEnumerable<GameObject> Objects => all.Where(g => g.InScene).ToList();
	internal static List<Component> Comps(bool inc) => Objects.Where(g => inc || g.activeInHierarchy).SelectMany(g => g.cs.ToArray()).ToList();
	internal static void At(int f, float t, Action a) { lock (q) q.Add((f, t, a)); }
	internal static void Try(Action a) { try { a(); } catch (Exception e) { Debug.LogError(e); } }
	static bool Due((int f, float t, Action a) w) => w.f <= Time.frameCount && w.t <= Time.time + 1e-4f;

	public static void Step()
	{
		SynchronizationContext.SetSynchronizationContext(ctx);
		Time.frameCount++;
		Time.time += Time.deltaTime = Delta * Time.timeScale;
		Try(Rewired.ReInput.Tick);
		var bs = Comps(false);
		foreach (var b in bs)
			if (b.on && !b.started) { b.started = true; b.Msg("Start"); }
		foreach (var n in new[] { "Update", "LateUpdate" })
			foreach (var b in bs)
				if (b.on && b.started) b.Msg(n);
		// Coroutines resume here after LateUpdate, while Unity resumes yield-null coroutines after
		// Update and before LateUpdate.
		foreach (var c in cos.ToArray()) c.Tick();
		for (;;)
		{
			List<(int f, float t, Action a)> d;
			lock (q) { d = q.FindAll(Due); q.RemoveAll(Due); }
			if (d.Count == 0) break;
			d.ForEach(w => Try(w.a));
		}
	}

	public static void Wait(float seconds) { for (var i = MathF.Round(seconds * 60); i > 0; i--) Step(); }
	public static void Quit() { foreach (var c in Comps(true)) c.Msg("OnApplicationQuit"); }

	public static void Clear()
	{
		all.ForEach(g => g.cs.Prepend<Object>(g).ToList().ForEach(o => o.dead = true));
		all.Clear(); cos.Clear(); lock (q) q.Clear();
		Time.time = Time.deltaTime = Time.frameCount = 0; Time.timeScale = 1;
		PlayerPrefs.d.Clear(); QualitySettings.lvl = 5; RenderSettings.fog = false;
		EventSystems.EventSystem.current = null;
		Rewired.ReInput.Reset();
		Galaxy.Api.GalaxyInstance.Reset();
		SynchronizationContext.SetSynchronizationContext(ctx);
	}

	public static GameObject Prefab(string name) => new(name) { asset = true };

	public static void Click(GameObject go)
	{
		for (var t = go.tr; t != null; t = t.p)
			if (t.GetComponent<EventSystems.BaseRaycaster>() is { enabled: false }) return;
		if (go.activeInHierarchy && go.GetComponent<UI.Button>() is { isActiveAndEnabled: true, interactable: true } b) Try(b.onClick.Invoke);
	}
}

public class Object
{
	internal bool dead;
	const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	static readonly Dictionary<(Type, string), MethodInfo> ms = new();
	static readonly Dictionary<Type, FieldInfo[]> fs = new();

	public virtual string name { get; set; }
	public static bool operator ==(Object a, Object b) => a is null || a.dead ? b is null || b.dead : ReferenceEquals(a, b);
	public static bool operator !=(Object a, Object b) => !(a == b);
	public static implicit operator bool(Object o) => o != null;
	internal Object Clone() => (Object)MemberwiseClone();

	internal static IEnumerable<Type> Chain(Type t) { for (; t != null; t = t.BaseType) yield return t; }
	internal static FieldInfo Field(Type t, string n) => Chain(t).Select(y => y.GetField(n, F)).FirstOrDefault(x => x != null);
	internal static MethodInfo Method(Type t, string n) => ms.TryGetValue((t, n), out var m) ? m : ms[(t, n)] = Chain(t).Select(y => y.GetMethod(n, F, Type.EmptyTypes)).FirstOrDefault(x => x != null);

	/// <summary>
	/// Does nothing here, as there are no scene loads; Unity moves the object into a scene that
	/// survives them.
	/// </summary>
	public static void DontDestroyOnLoad(Object o) { }
	// As in the engine, the object goes at the end of the frame.
	public static void Destroy(Object o) => Engine.At(Time.frameCount, 0, () => Kill(o));
	static void Kill(Object o)
	{
		if (o is GameObject g) g.Kill();
		else if (o is Component c) c.Kill();
		else if (o is not null) o.dead = true;
	}

	public static T FindObjectOfType<T>(bool includeInactive = false) => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
	public static T[] FindObjectsOfType<T>(bool includeInactive = false) => Engine.Comps(includeInactive).OfType<T>().ToArray();
	public static T Instantiate<T>(T o, Transform parent = null) where T : Object => Copy(o, parent, null);
	public static T Instantiate<T>(T o, Vector3 p, Quaternion r, Transform parent = null) where T : Object => Copy(o, parent, (p, r));

	static T Copy<T>(T o, Transform parent, (Vector3, Quaternion)? at) where T : Object
	{
		var m = new Dictionary<Object, Object>();
		if (o is not GameObject and not Component) { var s = o.Clone(); s.name += "(Clone)"; return (T)s; }
		var root = o as GameObject ?? ((Component)(Object)o).go;
		void Map(GameObject g)
		{
			foreach (var c in g.cs.Prepend<Object>(g)) m[c] = c.Clone();
			foreach (var k in g.tr.kids) Map(k.go);
		}
		Map(root);
		foreach (var c in m.Values)
		{
			var t = c.GetType();
			foreach (var f in fs.TryGetValue(t, out var fi) ? fi : fs[t] = Chain(t).SelectMany(y => y.GetFields(F)).ToArray()) f.SetValue(c, Remap(f.GetValue(c), m));
			if (c is Component k) k.awoke = k.on = k.started = false;
			else if (c is GameObject g) { g.asset = false; Engine.all.Add(g); }
		}
		var r = (GameObject)m[root];
		r.name = root.name + "(Clone)";
		if (at is var (p, q)) (r.tr.position, r.tr.rotation) = (p, q);
		r.tr.SetParent(parent);
		return (T)m[o];
	}

	static object Remap(object v, Dictionary<Object, Object> m)
	{
		if (v is Object o) return m.GetValueOrDefault(o, o);
		if (v is Events.UnityEventBase e) return e.Copy();
		var t = v?.GetType();
		if (v is not IList || !typeof(Object).IsAssignableFrom(t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : null)) return v;
		var l = v is Array a ? (IList)a.Clone() : (IList)Activator.CreateInstance(t, v);
		for (int i = 0; i < l.Count; i++) l[i] = Remap(l[i], m);
		return l;
	}
}

public class GameObject : Object
{
	internal List<Component> cs = new();
	internal Transform tr;
	internal bool self = true, asset;

	public GameObject(string name = "New Game Object")
	{
		this.name = name;
		cs.Add(tr = new Transform { go = this });
		Engine.all.Add(this);
	}

	public Transform transform => tr;
	public bool activeSelf => self;
	public bool activeInHierarchy => self && (tr.p == null ? !asset : tr.p.go.activeInHierarchy);
	internal bool InScene => !dead && (tr.p == null ? !asset : tr.p.go.InScene);
	public void SetActive(bool value) { if (self != value) { self = value; Sync(); } }
	/// <summary>
	/// Compares whole names only; Unity's GameObject.Find also reads a name containing slashes as a
	/// hierarchy path.
	/// </summary>
	public static GameObject Find(string name) => Engine.Objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

	public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
	public Component AddComponent(Type type)
	{
		var c = (Component)Activator.CreateInstance(type, true);
		c.go = this;
		cs.Add(c);
		c.Sync();
		return c;
	}

	public T GetComponent<T>() => cs.OfType<T>().FirstOrDefault();
	public T[] GetComponents<T>() => cs.OfType<T>().ToArray();

	internal void Sync()
	{
		foreach (var c in cs.ToArray()) c.Sync();
		foreach (var k in tr.kids.ToArray()) k.go.Sync();
	}

	internal void Kill()
	{
		if (dead) return;
		foreach (var k in tr.kids.ToArray()) k.go.Kill();
		foreach (var c in cs.ToArray()) c.Kill();
		tr.p?.kids.Remove(tr);
		dead = true;
		Engine.all.Remove(this);
	}
}

public class Component : Object
{
	internal GameObject go;
	internal bool awoke, on, started;
	internal virtual bool En => true;

	public GameObject gameObject => go;
	public Transform transform => go.tr;
	public override string name { get => go.name; set => go.name = value; }
	public T GetComponent<T>() => go.GetComponent<T>();

	internal void Msg(string n)
	{
		try
		{
			if (Method(GetType(), n)?.Invoke(this, null) is IEnumerator e) ((MonoBehaviour)this).StartCoroutine(e);
		}
		catch (TargetInvocationException x) { Debug.LogError(x.InnerException); }
	}

	internal void Sync()
	{
		if (dead) return;
		if (go.activeInHierarchy && !awoke) { awoke = true; Msg("Awake"); }
		var w = !dead && go.activeInHierarchy && En;
		if (w != on) Turn(w);
	}

	void Turn(bool w)
	{
		// Any switch-off stops coroutines here, including enabled = false; Unity stops them when
		// the GameObject is deactivated or destroyed, but not when the behaviour is only disabled.
		if (!(on = w)) (this as MonoBehaviour)?.StopAllCoroutines();
		Msg(w ? "OnEnable" : "OnDisable");
	}

	internal void Kill()
	{
		if (on) Turn(false);
		if (awoke) Msg("OnDestroy");
		dead = true;
		go.cs.Remove(this);
	}
}

public class Behaviour : Component
{
	bool en = true;
	internal override bool En => en;
	public bool enabled { get => en; set { en = value; Sync(); } }
	public bool isActiveAndEnabled => on;
}

public class MonoBehaviour : Behaviour
{
	public Coroutine StartCoroutine(IEnumerator e) => new(this, e, null);
	public Coroutine StartCoroutine(string n) => new(this, (IEnumerator)Method(GetType(), n).Invoke(this, null), n);
	public void StopCoroutine(string n) => Stop(c => c.n == n);
	public void StopAllCoroutines() => Stop(c => true);
	void Stop(Func<Coroutine, bool> p) { foreach (var c in Engine.cos.ToArray()) if (c.o == this && p(c)) c.Stop(); }
}

public sealed class Coroutine
{
	internal MonoBehaviour o;
	internal string n;
	internal bool done;
	readonly IEnumerator e;
	Coroutine sub;
	float until;
	int f;

	internal Coroutine(MonoBehaviour o, IEnumerator e, string n)
	{
		(this.o, this.e, this.n) = (o, e, n);
		Engine.cos.Add(this);
		Next();
	}

	internal void Stop() { done = true; Engine.cos.Remove(this); }
	internal void Tick() { if (!done && Time.frameCount > f && sub is null or { done: true } && Time.time >= until - 1e-4f) Next(); }

	void Next()
	{
		(sub, until, f) = (null, 0, Time.frameCount);
		try
		{
			if (!e.MoveNext()) { Stop(); return; }
		}
		catch (Exception x) { Debug.LogError(x); Stop(); return; }
		if (e.Current is WaitForSeconds w) until = Time.time + w.s;
		else if (e.Current is IEnumerator i) sub = new(o, i, null);
		else if (e.Current is Coroutine c) sub = c;
	}
}

public class WaitForSeconds
{
	internal float s;
	public WaitForSeconds(float t) => s = t;
}

public class Transform : Component
{
	internal Transform p;
	internal List<Transform> kids = new();
	internal Transform() { }

	/// <summary>
	/// Positions are stored as given and children do not follow a moved parent, unlike Unity's
	/// hierarchical transforms.
	/// </summary>
	public Vector3 position { get; set; }
	public Quaternion rotation { get; set; } = Quaternion.identity;
	public Transform parent { get => p; set => SetParent(value); }
	public int childCount => kids.Count;
	public Transform GetChild(int i) => kids[i];
	/// <summary>
	/// worldPositionStays is ignored and reparenting never changes a position, which matches Unity
	/// only when the argument is true.
	/// </summary>
	public void SetParent(Transform parent, bool worldPositionStays = true)
	{
		p?.kids.Remove(this);
		p = parent;
		p?.kids.Add(this);
		go.Sync();
	}
}

public class Sprite : Object { }

public struct Vector3
{
	public float x, y, z;
	public Vector3(float x, float y, float z = 0) => (this.x, this.y, this.z) = (x, y, z);
	public static readonly Vector3 zero = new();
	[JsonIgnore] public float sqrMagnitude => Dot(this, this);
	[JsonIgnore] public float magnitude => MathF.Sqrt(sqrMagnitude);
	[JsonIgnore] public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
	public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => a + -1 * b;
	public static Vector3 operator -(Vector3 a) => -1 * a;
	public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
	public static Vector3 operator *(float d, Vector3 a) => a * d;
	public static Vector3 operator /(Vector3 a, float d) => a * (1 / d);
	public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
	public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
	public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
	public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
	public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
}

public struct Quaternion
{
	public float x, y, z, w;
	public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);
	public static Quaternion identity => new(0, 0, 0, 1);
	static Quaternion A(float d, int i)
	{
		var h = new float[4];
		h[i] = MathF.Sin(d *= Mathf.Deg2Rad / 2);
		h[3] = MathF.Cos(d);
		return new(h[0], h[1], h[2], h[3]);
	}

	public static Quaternion Euler(float x, float y, float z) => A(y, 1) * A(x, 0) * A(z, 2);
	/// <summary>
	/// The up argument is ignored and roll is always zero; Unity's LookRotation uses up to set the
	/// roll.
	/// </summary>
	public static Quaternion LookRotation(Vector3 f, Vector3 up = default) => Euler(-MathF.Asin(f.normalized.y) * Mathf.Rad2Deg, MathF.Atan2(f.x, f.z) * Mathf.Rad2Deg, 0);
	public static Quaternion operator *(Quaternion a, Quaternion b) => new(
		a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
		a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
	public static Vector3 operator *(Quaternion q, Vector3 v)
	{
		var u = new Vector3(q.x, q.y, q.z);
		var t = 2 * Vector3.Cross(u, v);
		return v + q.w * t + Vector3.Cross(u, t);
	}
}

public struct Color
{
	public float r, g, b, a;
	public Color(float r, float g, float b, float a = 1) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
}

public static class Mathf
{
	public const float PI = MathF.PI, Epsilon = float.Epsilon, Infinity = float.PositiveInfinity, Deg2Rad = PI / 180, Rad2Deg = 180 / PI;
	public static float Abs(float f) => Math.Abs(f);
	public static int Abs(int i) => Math.Abs(i);
	public static float Sign(float f) => f < 0 ? -1 : 1;
	public static float Min(float a, float b) => Math.Min(a, b);
	public static int Min(int a, int b) => Math.Min(a, b);
	public static float Max(float a, float b) => Math.Max(a, b);
	public static int Max(int a, int b) => Math.Max(a, b);
	public static float Clamp(float v, float a, float b) => Math.Clamp(v, a, b);
	public static int Clamp(int v, int a, int b) => Math.Clamp(v, a, b);
	public static float Clamp01(float v) => Clamp(v, 0, 1);
	public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
	public static float InverseLerp(float a, float b, float v) => a == b ? 0 : Clamp01((v - a) / (b - a));
	public static float Log10(float f) => MathF.Log10(f);
	public static float Round(float f) => MathF.Round(f);
}

public static class Time
{
	public static float time, deltaTime, timeScale = 1;
	public static int frameCount;
}

/// <summary>
/// Values live only in memory and Engine.Clear empties them; Unity's PlayerPrefs persist between
/// runs.
/// </summary>
public static class PlayerPrefs
{
	internal static Dictionary<string, object> d = new();
	static T Get<T>(string k, T v) => d.TryGetValue(k, out var o) && o is T t ? t : v;
	public static int GetInt(string k, int v = 0) => Get(k, v);
	public static float GetFloat(string k, float v = 0) => Get(k, v);
	public static string GetString(string k, string v = "") => Get(k, v);
	public static void SetInt(string k, int v) => d[k] = v;
	public static void SetFloat(string k, float v) => d[k] = v;
	public static void SetString(string k, string v) => d[k] = v;
	public static bool HasKey(string k) => d.ContainsKey(k);
}

public enum LogType { Error, Assert, Warning, Log, Exception }

public static class Debug
{
	/// <summary>
	/// The context object is ignored here, in all three log methods.
	/// </summary>
	public static void Log(object m, Object c = null) => W(m, LogType.Log);
	public static void LogWarning(object m, Object c = null) => W(m, LogType.Warning);
	public static void LogError(object m, Object c = null) => W(m, LogType.Error);

	static void W(object m, LogType t)
	{
		var e = m as Exception;
		var s = e != null ? $"{e.GetType().Name}: {e.Message}" : $"{m}";
		Console.Out.WriteLine(t == LogType.Log ? s : $"{t}: {s}\n{e?.StackTrace}".Trim());
		Application.logMessageReceived?.Invoke(s, e?.StackTrace ?? "", t);
	}
}

public static class Application
{
	public static Action<string, string, LogType> logMessageReceived;
	/// <summary>
	/// Always false here, while Unity reports true inside the editor.
	/// </summary>
	public static bool isEditor => false;
}

public static class Random
{
	static System.Random r = new();
	public static float value => (float)r.NextDouble();
	public static float Range(float min, float max) => min + value * (max - min);
	public static int Range(int min, int max) => max <= min ? min : r.Next(min, max);
}

public static class QualitySettings
{
	internal static int lvl = 5;
	/// <summary>
	/// Fixed at six levels; in Unity the count comes from the project's quality settings.
	/// </summary>
	public static int count => 6;
	public static int GetQualityLevel() => lvl;
	public static void SetQualityLevel(int i, bool applyExpensiveChanges = true) => lvl = Math.Clamp(i, 0, 5);
}

public static class RenderSettings
{
	public static bool fog;
}

public struct Keyframe
{
	public float time, value;
	public Keyframe(float time, float value) => (this.time, this.value) = (time, value);
}

public class AnimationCurve
{
	public Keyframe[] keys;
	public AnimationCurve(params Keyframe[] keys) => this.keys = keys;
	public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new(new(t0, v0), new(t1, v1));

	/// <summary>
	/// Interpolates linearly between neighbouring keys and holds the last key's value past the end;
	/// Unity evaluates curves with the keys' tangents.
	/// </summary>
	public float Evaluate(float t)
	{
		int i = 1;
		while (i < keys.Length && keys[i].time < t) i++;
		return i >= keys.Length ? keys.LastOrDefault().value : Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, t));
	}
}

public static class JsonUtility
{
	/// <summary>
	/// Enums are written and read as names here, while Unity's JsonUtility uses their numbers.
	/// </summary>
	static readonly JsonSerializerOptions O = new() { IncludeFields = true, Converters = { new JsonStringEnumConverter() } }, P = new(O) { WriteIndented = true };

	public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, O);
	public static string ToJson(object o, bool pretty = false) => JsonSerializer.Serialize(o, o.GetType(), pretty ? P : O);

	/// <summary>
	/// Also fills writable public properties; Unity's JsonUtility fills fields only.
	/// </summary>
	public static void FromJsonOverwrite(string json, object o)
	{
		var t = o.GetType();
		foreach (var j in JsonDocument.Parse(json).RootElement.EnumerateObject())
			if (Object.Field(t, j.Name) is { } f) f.SetValue(o, j.Value.Deserialize(f.FieldType, O));
			else if (t.GetProperty(j.Name) is { CanWrite: true } p) p.SetValue(o, j.Value.Deserialize(p.PropertyType, O));
	}
}

public class SerializeField : Attribute { }
public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
public class DisallowMultipleComponent : Attribute { }
