/*
 * Dispatch runs the action immediately on the calling thread.
 */
using System;

namespace Timber_and_Stone.Utility
{
	public static class UnityThreading
	{
		public static void Dispatch(Action action)
		{
			action();
		}
	}
}
