/*
 * Computes the XP needed for a level by recursion from level one's fixed amount.
 */
using UnityEngine;
using DG.Tweening;

namespace RALNEDEX
{
	public abstract class XPSystem
	{
		public const float NEXT_LEVEL_MODIFYER = 2.2f;
		public const int FIRST_LEVEL_XP_AMOUNT = 1000;

		public static int XPToLevel(int levelNumber)
		{
			if (levelNumber <= 0)
				return 0;
			
			if (levelNumber == 1)
				return FIRST_LEVEL_XP_AMOUNT;
			
			// Example: level 2 gives floor(1000*1.2+800) = 2000, and level 3 gives
			// floor(2000*1.2+800) = 3200.
			int fromXp = XPToLevel(levelNumber - 1);
			return Mathf.FloorToInt(fromXp * 1.2f + 800f);
		}
	}
}
