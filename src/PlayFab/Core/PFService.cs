/*
 * Lazily creates and caches one instance per requested type, using its parameterless constructor.
 */
using System;
using System.Collections.Generic;

namespace DRIVE.PlayFab.Core
{
	public static class PFService
	{
		private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public static T Get<T>() where T : new()
		{
			if (!services.TryGetValue(typeof(T), out object service))
			{
				services[typeof(T)] = service = new T();
			}
			return (T)service;
		}
	}
}
