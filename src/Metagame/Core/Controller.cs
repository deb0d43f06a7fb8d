/*
 * EventLoop pairs event types with async handlers and holds a completion source that Exit
 * resolves. Controller stacks loops while RunLoop awaits that exit. It then removes the loop and
 * hands queued events to the new top loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace DRIVE.Metagame.Core
{
	public interface IEvent
	{
	}

	public class EventLoop
	{
		public readonly string name;
		public readonly object owner;
		/// <summary>
		/// Each event type has one handler; adding another for the same type replaces it.
		/// </summary>
		internal readonly Dictionary<Type, Func<IEvent, UniTask>> handlers = new Dictionary<Type, Func<IEvent, UniTask>>();
		internal readonly UniTaskCompletionSource exit = new UniTaskCompletionSource();
		internal bool busy;

		public EventLoop(string name, object owner)
		{
			this.name = name;
			this.owner = owner;
		}

		public void AddHandler<T>(Func<T, UniTask> handler) where T : IEvent
		{
			handlers[typeof(T)] = e => handler((T)e);
		}

		public void Exit()
		{
			// TrySetResult makes a second Exit call harmless.
			exit.TrySetResult();
		}
	}

	/// <summary>
	/// Keeps the running loops, the newest on top. Raised events reach the top loop at once and are
	/// dropped while one of its handlers runs; enqueued events wait until no handler runs.
	/// </summary>
	public class Controller
	{
		private readonly List<EventLoop> loops = new List<EventLoop>();
		private readonly Queue<IEvent> queue = new Queue<IEvent>();

		public async UniTask RunLoop(EventLoop eventLoop)
		{
			loops.Add(eventLoop);
			Debug.Log($"[Controller] Loop started: {eventLoop.name}");
			await eventLoop.exit.Task;
			loops.Remove(eventLoop);
			Debug.Log($"[Controller] Loop ended: {eventLoop.name}");
			RunQueued();
		}

		public void RaiseEvent(IEvent e)
		{
			EventLoop top = loops.LastOrDefault();
			if (top != null && !top.busy) Handle(top, e);
		}

		public void EnqueueEvent(IEvent e)
		{
			queue.Enqueue(e);
			RunQueued();
		}

		private void RunQueued()
		{
			EventLoop top = loops.LastOrDefault();
			// With no loop running, queued events are discarded rather than kept for a later loop.
			if (top == null) queue.Clear();
			while (top != null && !top.busy && queue.Count > 0) Handle(top, queue.Dequeue());
		}

		private async void Handle(EventLoop eventLoop, IEvent e)
		{
			// Handlers are looked up by exact runtime type; an event without a handler is dropped
			// and leaves the loop free.
			if (!eventLoop.handlers.TryGetValue(e.GetType(), out Func<IEvent, UniTask> handler)) return;
			// busy is set before the first await, so an event raised while the handler runs is
			// dropped and queued ones wait.
			eventLoop.busy = true;
			try
			{
				await handler(e);
			}
			catch (Exception ex)
			{
				// A failing handler is logged and the loop stays usable.
				Debug.LogError($"[Controller] {eventLoop.name} failed on {e.GetType().Name}: {ex}");
			}
			eventLoop.busy = false;
			RunQueued();
		}
	}
}
