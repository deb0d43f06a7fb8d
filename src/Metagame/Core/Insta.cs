/*
 * Binding is process-wide: the static dictionary gives every object's field of one type the same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DRIVE.Metagame.Core
{
	[AttributeUsage(AttributeTargets.Field)]
	public class InstaBindAttribute : Attribute
	{
	}

	/// <summary>
	/// Fills every [InstaBind] field with the one shared instance of its type, created on first need.
	/// </summary>
	public static class Insta
	{
		private static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

		public static void Init(object target)
		{
			// Base classes are walked too, so inherited private fields are bound.
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.GetCustomAttribute<InstaBindAttribute>() == null) continue;
					if (!instances.TryGetValue(field.FieldType, out object instance))
					{
						// The instance is created through the parameterless constructor, which the
						// field type must have.
						instances[field.FieldType] = instance = Activator.CreateInstance(field.FieldType);
					}
					field.SetValue(target, instance);
				}
			}
		}
	}
}
