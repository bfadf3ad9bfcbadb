/*
 * Static helpers over Unity's Resources folders. GetAll loads all GameObjects under a given
 * folder. The nested Cars and Locations classes do the same under their fixed folders, or load one
 * prefab by name.
 */
using UnityEngine;

namespace RALNEDEX
{
	/// <summary>
	/// Abstract, with a protected constructor, so it is never instantiated; all members are static.
	/// </summary>
	public abstract class OGResources
	{
		protected OGResources () {}

		public static GameObject[] GetAll(string folder = "")
		{
			return Resources.LoadAll<GameObject>(folder);
		}

		public abstract class Cars
		{
			public const string FOLDER = "Cars";

			protected Cars () {}

			public static GameObject[] GetAll()
			{
				return Resources.LoadAll<GameObject>(FOLDER);
			}
			
			public static GameObject Load(string name)
			{
				return Resources.Load<GameObject>(FOLDER + "/" + name);
			}
		}

		public abstract class Locations
		{
			public const string FOLDER = "Locations";

			protected Locations () {}

			public static GameObject[] GetAll()
			{
				return Resources.LoadAll<GameObject>(FOLDER);
			}

			public static GameObject Load(string name)
			{
				return Resources.Load<GameObject>(FOLDER + "/" + name);
			}
		}
	}
}
