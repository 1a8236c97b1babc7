using System;
using System.Reflection;

namespace TelleDex.Common
{
	public static class Helpers
	{
		/// <summary>
		/// Copies each public readable property of source to the public writable property of the
		/// same name and a compatible type on destination.
		/// </summary>
		public static void CopySourceProperties(object source, object destination)
		{
			PropertyInfo[] targets = destination.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
			foreach (PropertyInfo from in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!from.CanRead || from.GetIndexParameters().Length > 0)
				{
					continue;
				}
				PropertyInfo to = Array.Find(targets, p => p.Name == from.Name && p.GetSetMethod() != null
					&& p.GetIndexParameters().Length == 0 && p.PropertyType.IsAssignableFrom(from.PropertyType));
				if (to != null)
				{
					to.SetValue(destination, from.GetValue(source, null), null);
				}
			}
		}
	}
}
