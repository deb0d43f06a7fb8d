// The example program: plays the engine's, the devices' and the physics' part for the game's scripts,
// reading typed commands from standard input, one a line.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DRIVE.StoreSDKWrapper;
using NWH.VehiclePhysics2;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

Scene.Build();
Engine.Step();
DRIVE.UI.Windows.Career.CareerRacesWindow.Get.Flow();
string line;
while ((line = Console.ReadLine()) != null)
{
	// Splitting drops empty entries, so repeated spaces are ignored and a blank line is skipped.
	string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	if (words.Length == 0) continue;
	// rest is every word after the command, rejoined with single spaces, so a multi-word action
	// name survives.
	string rest = string.Join(' ', words.Skip(1));
	// Parsing uses the invariant culture, so 0.5 reads the same under any locale.
	float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
	switch (words[0])
	{
		case "wait":
			Engine.Wait(Number(1));
			break;
		case "press":
			// A press spans two frames, one with the button down and one after release, so scripts
			// reading GetButtonDown see it once.
			ReInput.Press(rest);
			Engine.Step();
			ReInput.Release(rest);
			Engine.Step();
			break;
		case "hold":
			ReInput.Press(rest);
			break;
		case "release":
			ReInput.Release(rest);
			break;
		case "axis":
			// The last word is the value and the words between form the action: "axis Move
			// Horizontal -1" sets Move Horizontal to -1.
			ReInput.SetAxis(string.Join(' ', words.Skip(1).SkipLast(1)), Number(words.Length - 1));
			break;
		case "device":
			// keyboard and mouse pick their own types and any other word picks a joystick. Only
			// wheel adds the Racing Wheel template, which the glyph manager reports as a steering
			// wheel.
			ReInput.UseController(rest == "keyboard" ? ControllerType.Keyboard : rest == "mouse" ? ControllerType.Mouse : ControllerType.Joystick,
				rest == "wheel" ? "Racing Wheel" : null, rest == "wheel" ? 2 : 0);
			break;
		case "move":
			if (Find(words[1]) is GameObject moved) moved.transform.position = new Vector3(Number(2), Number(3), Number(4));
			break;
		case "dump":
			// Without a name every active object is dumped. With a name, objects are dumped only
			// when Find sees one; otherwise Find has already printed its message.
			if (rest == "" || Find(rest) != null)
				foreach (GameObject go in Engine.Objects.Where(o => o.activeInHierarchy && (rest == "" || o.name == rest))) Dump(go);
			break;
		case "click":
			if (Find(rest) is not GameObject clicked) break;
			// The mouse is made active and a frame is stepped before the click, so scripts
			// tracking the last device see the mouse first.
			ReInput.UseController(ControllerType.Mouse);
			Engine.Step();
			Engine.Click(clicked);
			Engine.Step();
			break;
		case "open":
			DRIVE.UI.Windows.Career.CareerRacesWindow.Get.Flow();
			break;
		case "quit":
			Engine.Quit();
			// Returning ends the program here, so the Engine.Quit after the loop is reached only
			// when input runs out.
			return;
		default:
			Console.WriteLine("commands: wait <s> | press|hold|release <action> | axis <action> <value> | device keyboard|joystick|wheel|mouse | click <object> | open | move <object> <x> <y> <z> | dump [object] | quit");
			break;
	}
}
Engine.Quit();

// An active object by its name, or a message that there is none.
static GameObject Find(string name)
{
	GameObject go = GameObject.Find(name);
	if (go == null) Console.WriteLine($"no active object named {name}");
	return go;
}

// What a renderer would show: each object with its components' fields.
static void Dump(GameObject go)
{
	Console.WriteLine($"{go.name} {go.transform.position}");
	foreach (Component component in go.GetComponents<Component>())
	{
		if (component is Text text) Console.WriteLine($"  Text = {text.text}");
		// Walks up the base types while they belong to the game's assembly (the one with
		// StoreManager) or are VehicleController, and stops at the first that is neither.
		for (Type type = component.GetType(); type != null && (type.Assembly == typeof(StoreManager).Assembly || type == typeof(VehicleController)); type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// An auto-property's backing field, such as <speed>k__BackingField, prints as
				// speed.
				Console.WriteLine($"  {type.Name}.{field.Name.Replace("k__BackingField", "").Trim('<', '>')} = {Show(field.GetValue(component))}");
			}
		}
	}
}

// string is matched before IEnumerable so it prints whole rather than as characters. Collections
// show their first 12 items, each through Show, and a destroyed Unity object prints as null.
static string Show(object value) => value switch
{
	null => "null",
	UnityEngine.Object o => o ? o.name : "null",
	string s => s,
	IEnumerable items => "[" + string.Join(", ", items.Cast<object>().Take(12).Select(Show)) + "]",
	_ => value.ToString()
};
