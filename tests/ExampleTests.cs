/*
 * Runs the example program's entry point with scripted console input and captured output. It
 * checks that gear and camera changes show in dumps and that missing or inactive objects are
 * reported by name.
 */
using System;
using System.IO;
using Xunit;

// The example program, given the player's commands as typed.
public class ExampleTests
{
	[Fact]
	public void DumpShowsGearAndCameraChangesAndAnUnknownOrHiddenObjectIsNamedAndSkipped()
	{
		World.Build();
		var output = new StringWriter();
		var console = Console.Out;
		Console.SetOut(output);
		Console.SetIn(new StringReader("wait 1\npress Cancel\npress Submit\nwait 4\npress GearUp\npress Change Camera\nclick Photo 2\nmove Nothing 0 0 0\ndump Car(Clone)\ndump Camera\nquit\n"));
		typeof(Scene).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
		Console.SetOut(console);
		// Both messages must appear back to back, so each skipped command prints exactly one line.
		Assert.Contains("no active object named Photo 2\nno active object named Nothing\n", output.ToString());
		Assert.Contains("VehicleController.gear = 2", output.ToString());
		Assert.Contains("CameraCarFollower.cameraType = Near", output.ToString());
	}
}
