/*
 * Gameplay event types with no data, except EndRaceEvent. Its forced flag is left false when
 * CheckpointsManager enqueues it after the last checkpoint.
 */
using DRIVE.Metagame.Core;

namespace DRIVE.Metagame.Events.Gameplay
{
	public class GearUpEvent : IEvent { }

	public class GearDownEvent : IEvent { }

	public class ResetCarEvent : IEvent { }

	public class ResetCarEndEvent : IEvent { }

	public class SloMoEvent : IEvent { }

	public class ChangeCameraEvent : IEvent { }

	public class ChangeQualityEvent : IEvent { }

	public class StartRaceEvent : IEvent { }

	public class EndRaceEvent : IEvent
	{
		public bool forced;
	}
}
