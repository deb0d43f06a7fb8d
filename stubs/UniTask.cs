// Stand-in for UniTask (Cysharp.Threading.Tasks, not rebuilt): Task-backed async tasks that resume on the engine stand-in's frame loop.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks;

public enum PlayerLoopTiming { Initialization, EarlyUpdate, FixedUpdate, PreUpdate, Update, PreLateUpdate, PostLateUpdate, LastPostLateUpdate }

[AsyncMethodBuilder(typeof(UniTaskMethodBuilder))]
public readonly struct UniTask
{
	readonly Task t;
	public UniTask(Task task) => t = task;
	internal Task T => t ?? Task.CompletedTask;
	public TaskAwaiter GetAwaiter() => T.GetAwaiter();

	public static UniTask CompletedTask => default;
	/// <summary>
	/// The timing argument is ignored and the task always resumes on the next frame; in UniTask the
	/// timing picks the player loop stage, which can resume within the current frame.
	/// </summary>
	public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update) => At(Time.frameCount + 1, 0);
	public static UniTask Delay(int ms) => At(Time.frameCount, Time.time + ms / 1000f);

	static UniTask At(int frame, float time)
	{
		var s = new TaskCompletionSource();
		Engine.At(frame, time, () => s.TrySetResult());
		return new(s.Task);
	}
}

public class UniTaskCompletionSource
{
	readonly TaskCompletionSource s = new();
	public UniTask Task => new(s.Task);
	public bool TrySetResult() => s.TrySetResult();
}

public struct UniTaskMethodBuilder
{
	AsyncTaskMethodBuilder b;
	public static UniTaskMethodBuilder Create() => default;
	public UniTask Task => new(b.Task);
	public void Start<S>(ref S m) where S : IAsyncStateMachine => b.Start(ref m);
	public void SetStateMachine(IAsyncStateMachine m) => b.SetStateMachine(m);
	public void SetResult() => b.SetResult();
	public void SetException(Exception e) => b.SetException(e);
	public void AwaitOnCompleted<A, S>(ref A a, ref S m) where A : INotifyCompletion where S : IAsyncStateMachine => b.AwaitOnCompleted(ref a, ref m);
	public void AwaitUnsafeOnCompleted<A, S>(ref A a, ref S m) where A : ICriticalNotifyCompletion where S : IAsyncStateMachine => b.AwaitUnsafeOnCompleted(ref a, ref m);
}
