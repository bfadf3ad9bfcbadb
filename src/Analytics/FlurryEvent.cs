/*
 * Enumerates analytics event kinds, covering level progress, car purchase and paint, and level
 * time.
 */
using UnityEngine;
using RALNEDEX;

namespace Analytics
{
	public enum FlurryEvent
	{
		LEVEL_REACHED,
		LEVEL_FAILED,
		LEVEL_COMPLETED,
		CAR_PAINT,
		CAR_BOUGHT,
		LEVEL_TIME_EVENT
	}
}
