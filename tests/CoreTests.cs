/*
 * Checks the controller's delivery rules on one loop. The Ping handler blocks on a completion
 * source, so the test can see which raised and enqueued events reach a handler. The BackEvent
 * handler exits the loop, which completes the task RunLoop returns.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DRIVE.Metagame.Core;
using DRIVE.Metagame.Events;
using UnityEngine;
using Xunit;

// The event controller that every screen's loop runs on.
public class CoreTests
{
	class Ping : IEvent
	{
	}

	class Unhandled : IEvent
	{
	}

	[Fact]
	public void RaisedEventsDropWhileAHandlerRunsQueuedOnesWaitInOrderAndUnhandledOnesDrop()
	{
		World.Build();
		var controller = new Controller();
		var loop = new EventLoop("Test", this);
		var seen = new List<string>();
		var release = new UniTaskCompletionSource();
		loop.AddHandler<Ping>(async e =>
		{
			seen.Add("ping");
			await release.Task;
		});
		loop.AddHandler<BackEvent>(async e =>
		{
			seen.Add("back");
			loop.Exit();
		});
		UniTask run = controller.RunLoop(loop);
		controller.RaiseEvent(new Ping());
		controller.RaiseEvent(new Ping());
		controller.EnqueueEvent(new Unhandled());
		controller.EnqueueEvent(new BackEvent());
		// The second raised Ping arrived while the first handler still awaited release, so it was
		// dropped rather than run later.
		Assert.Equal(new[] { "ping" }, seen);

		release.TrySetResult();
		Engine.Step();
		Assert.Equal(new[] { "ping", "back" }, seen);
		Assert.True(run.GetAwaiter().IsCompleted);
	}
}
