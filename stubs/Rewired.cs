// Stand-in for the Rewired input library: fixed devices, actions held or set by the host, per-frame edges and event delegates, UI navigation and submit.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rewired
{
	public enum UpdateLoopType { Update, FixedUpdate, PrePostUpdate }
	public enum ControllerType { Keyboard, Mouse, Joystick, Custom }
	public enum InputActionEventType { ButtonJustPressed, ButtonJustReleased }

	public struct InputActionEventData
	{
		public string actionName;
		public int playerId;
	}

	public struct InputActionSourceData
	{
		public Controller controller;
	}

	public class ControllerTemplate
	{
		public string name;
	}

	public class Controller
	{
		public int id;
		public ControllerType type;
		public string name;
		public IList<ControllerTemplate> Templates = new List<ControllerTemplate>();
		public override string ToString() => $"{name} ({type} {id})";
	}

	public class Joystick : Controller
	{
		internal float[] motors;
		public bool supportsVibration => motors.Length > 0;
		public int vibrationMotorCount => motors.Length;
		public void SetVibration(int motor, float value) => motors[motor] = Mathf.Clamp01(value);
		public float GetVibration(int motor) => motors[motor];
	}

	public class Player
	{
		record Reg(Action<InputActionEventData> F, UpdateLoopType L, InputActionEventType T, string A);

		readonly List<Reg> regs = new List<Reg>();
		public readonly int id;
		public readonly ControllerHelper controllers = new ControllerHelper();
		internal Player(int id) => this.id = id;

		/// <summary>
		/// A held action reads 1, and any other action reads the value set by the host, 0 by
		/// default; no device is polled, unlike Rewired.
		/// </summary>
		public float GetAxis(string a) => ReInput.held.Contains(a) ? 1f : ReInput.axes.GetValueOrDefault(a);
		public bool GetButtonDown(string a) => ReInput.down.Contains(a);
		public bool GetButtonUp(string a) => ReInput.up.Contains(a);
		/// <summary>
		/// Lists just the last used device whenever the action's value is non-zero, rather than the
		/// real sources.
		/// </summary>
		public IList<InputActionSourceData> GetCurrentInputSources(string a) => GetAxis(a) == 0 ? new List<InputActionSourceData>() : new List<InputActionSourceData> { new InputActionSourceData { controller = ReInput.last } };
		public void AddInputEventDelegate(Action<InputActionEventData> f, UpdateLoopType loop, InputActionEventType type, string action) => regs.Add(new Reg(f, loop, type, action));
		public void RemoveInputEventDelegate(Action<InputActionEventData> f) => regs.RemoveAll(r => r.F == f);

		internal void Fire()
		{
			foreach (var r in regs.ToList())
			{
				var on = r.T == InputActionEventType.ButtonJustPressed ? GetButtonDown(r.A) : GetButtonUp(r.A);
				// Only delegates registered for the Update loop ever fire, and only during Tick;
				// FixedUpdate and PrePostUpdate registrations stay silent, unlike Rewired.
				if (on && r.L == UpdateLoopType.Update && regs.Contains(r))
					r.F(new InputActionEventData { actionName = r.A, playerId = id });
			}
		}

		internal void Clear() => regs.Clear();

		public class ControllerHelper
		{
			public IList<Joystick> Joysticks => ReInput.devices.OfType<Joystick>().ToList();
		}
	}

	public static class ReInput
	{
		internal static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static HashSet<string> before = new HashSet<string>();
		static readonly Dictionary<int, Player> all = new Dictionary<int, Player>();
		/// <summary>
		/// The device set is fixed: a keyboard, a mouse, two gamepads with vibration and a wheel.
		/// Nothing connects or disconnects, unlike Rewired.
		/// </summary>
		internal static readonly Controller[] devices =
		{
			new Controller { name = "Keyboard", type = ControllerType.Keyboard },
			new Controller { name = "Mouse", type = ControllerType.Mouse },
			Pad("Gamepad", 0, 2, "Gamepad"), Pad("Gamepad", 1, 2, "Gamepad"), Pad("Racing Wheel", 2, 0, "Racing Wheel")
		};
		internal static Controller last = devices[0];
		public static readonly PlayerHelper players = new PlayerHelper();
		public static readonly ControllerHelper controllers = new ControllerHelper();

		static Joystick Pad(string name, int id, int motors, string template) => new Joystick { name = name, id = id, type = ControllerType.Joystick, motors = new float[motors], Templates = { new ControllerTemplate { name = template } } };

		public static void Press(string action) => held.Add(action);
		public static void Release(string action) => held.Remove(action);
		public static void SetAxis(string action, float value) => axes[action] = value;

		public static void UseController(ControllerType type, string template = null, int id = 0)
		{
			var m = devices.Where(c => c.type == type && (template == null || c.Templates.Any(t => t.name == template))).ToList();
			last = m.FirstOrDefault(c => c.id == id) ?? m[0];
		}

		public static void Tick()
		{
			down.Clear();
			up.Clear();
			down.UnionWith(held.Except(before));
			up.UnionWith(before.Except(held));
			before = new HashSet<string>(held);
			foreach (var p in all.Values.ToList())
				p.Fire();
		}

		public static void Reset()
		{
			held.Clear();
			down.Clear();
			up.Clear();
			before.Clear();
			axes.Clear();
			last = devices[0];
			foreach (var p in all.Values)
				p.Clear();
			foreach (var j in devices.OfType<Joystick>())
				Array.Clear(j.motors);
		}

		public class PlayerHelper
		{
			public Player GetPlayer(int id) => all.TryGetValue(id, out var p) ? p : all[id] = new Player(id);
		}

		public class ControllerHelper
		{
			public Controller GetLastActiveController() => last;
		}
	}
}

namespace Rewired.Integration.UnityUI
{
	public class RewiredStandaloneInputModule : MonoBehaviour
	{
		public string submitButton = "Submit";
		int pushed;

		// Off the mouse, each push of Horizontal or Vertical selects the next (right, down) or previous (left, up) active, interactable Selectable in scene order; the engine looks for the nearest in the direction.
		void Update()
		{
			var p = ReInput.players.GetPlayer(0);
			var d = Math.Sign(p.GetAxis("Horizontal") - p.GetAxis("Vertical"));
			if (d != 0 && d != pushed && ReInput.controllers.GetLastActiveController().type != ControllerType.Mouse && EventSystem.current != null)
			{
				var s = FindObjectsOfType<Selectable>().Where(x => x.isActiveAndEnabled && x.interactable).ToList();
				var i = s.FindIndex(x => x.gameObject == EventSystem.current.currentSelectedGameObject);
				if (i >= 0 && i + d >= 0 && i + d < s.Count) EventSystem.current.SetSelectedGameObject(s[i + d].gameObject);
			}
			pushed = d;
			if (string.IsNullOrEmpty(submitButton) || !p.GetButtonDown(submitButton) || EventSystem.current == null)
				return;
			var go = EventSystem.current.currentSelectedGameObject;
			var b = go != null ? go.GetComponent<Button>() : null;
			if (b != null && b.isActiveAndEnabled && b.interactable)
				b.onClick.Invoke();
		}
	}
}
