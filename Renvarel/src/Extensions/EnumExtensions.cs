using System;
using System.Collections.Generic;
using System.Reflection;

namespace Renvarel.Extensions
{
	public static class EnumExtensions
	{
		/// <summary>
		/// Reads the attribute from the enum field whose name matches the value; a combined flags
		/// value or an undefined value has no such field, so GetField returns null and so does
		/// the lookup.
		/// </summary>
		public static T GetCustomAttribute<T>(this Enum value) where T : Attribute
		{
			string name = value.ToString();
			return name == null ? null : value.GetType().GetField(name)?.GetCustomAttribute<T>();
		}

		public static IEnumerable<T> GetCustomAttributes<T>(this Enum value) where T : Attribute
		{
			string name = value.ToString();
			return name == null ? null : value.GetType().GetField(name)?.GetCustomAttributes<T>();
		}

		public static bool HasAttribute<T>(this Enum value) where T : Attribute
		{
			return !(value.GetCustomAttribute<T>() is null);
		}
	}
}
