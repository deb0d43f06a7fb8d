using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using DRIVE.Metagame.Core;
using DRIVE.PlayFab.Core;
using DRIVE.UI.Navigation.Glyphs.Core;
using Rewired;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from the example's objects in an empty scene, with no shared instances or listeners left over.
public static class World
{
	public static readonly List<string> Logs = new List<string>();

	static World()
	{
		Application.logMessageReceived += (message, stackTrace, type) => Logs.Add(message);
	}

	public static void Build()
	{
		foreach (var type in new[] { typeof(Insta), typeof(PFService) })
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
			{
				((IDictionary)field.GetValue(null)).Clear();
			}
		}
		typeof(RewiredGlyphManager).GetField(nameof(RewiredGlyphManager.ControllerChanged), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		Logs.Clear();
		Scene.Build();
	}

	// A button action pressed for one frame and released the next.
	public static void Tap(string action)
	{
		ReInput.Press(action);
		Engine.Step();
		ReInput.Release(action);
		Engine.Step();
	}
}
