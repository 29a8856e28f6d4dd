/*
 * Adds a ForEach extension that runs an action on each element in enumeration order.
 */
using System;

using System.Collections;
using System.Collections.Generic;

internal static class Extensions
{
	public static void ForEach<T>(this IEnumerable<T> ie, System.Action<T> action)
	{
		foreach (T i in ie)
		{
			action(i);
		}
	}
}
