// Stand-in for NWH Vehicle Physics 2: the input providers and a vehicle that keeps what it is told, no simulation.
using System.Collections.Generic;
using NWH.VehiclePhysics2.Input;
using Rewired;
using UnityEngine;

namespace NWH.VehiclePhysics2
{
	public class VehicleController : MonoBehaviour
	{
		public float throttle, brakes, steering, handbrake;
		public int gear = 1, forwardGears = 5;
		public bool differentialLocked;

		/// <summary>
		/// Only the gear number changes, within -1 to forwardGears; there is no gearbox timing or
		/// engine response as in NWH Vehicle Physics.
		/// </summary>
		public void ShiftUp() => gear = Mathf.Min(gear + 1, forwardGears);
		public void ShiftDown() => gear = Mathf.Max(gear - 1, -1);
	}
}

namespace NWH.VehiclePhysics2.Input
{
	public abstract class VehicleInputProviderBase : MonoBehaviour
	{
		public abstract float Throttle();
		public abstract float Brakes();
		public abstract float Steering();
		public abstract float Handbrake();
	}
}

namespace Z_Plugins.NWH.Vehicle_Physics_2.Scripts.OptionalPackages.Input.DefaultInput
{
	// Reads Rewired player 0's actions.
	public class DefaultInputProvider : VehicleInputProviderBase
	{
		static Player P => ReInput.players.GetPlayer(0);
		public override float Throttle() => P.GetAxis("Throttle");
		public override float Brakes() => P.GetAxis("Brake");
		public override float Steering() => P.GetAxis("Steering");
		public override float Handbrake() => P.GetAxis("Handbrake");
		public IList<InputActionSourceData> SteeringActionSources() => P.GetCurrentInputSources("Steering");
	}
}
