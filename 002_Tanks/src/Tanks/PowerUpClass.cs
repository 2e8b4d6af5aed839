/*
 * Maps tier and level numbers to labels and tier colours from static arrays indexed directly by
 * the number. Index 0 holds an empty label, and a number outside an array's bounds throws
 * IndexOutOfRangeException.
 */
using System;
using UnityEngine;
using TouchScript.Gestures;

namespace Tanks
{
	public class PowerUpClass
	{
		public PowerUpClass () {}
		
		private static string[] levelNames = {"", "l", "ll", "lll", "lV"};
		private static string[] tierNames = {"", "l", "ll", "lll", "lV", "V"};
		
		private static Color[] tierColors = {new Color32(000,000,000,255), new Color32(111,114,69,255), new Color32(145,172,181,255), new Color32(221,178,75,255), new Color32(0,0,0,255), new Color32(0,0,0,255)};
		
		public static String GetTierName(int clas)
		{
			return tierNames[clas];
		}
		
		public static Color GetTierColor(int clas)
		{
			// clas is used as the index unchanged, so 2 gives the third colour entry.
			return tierColors[clas];
		}
		
		public static String GetLevelName(int level)
		{
			return levelNames[level];
		}
	}
}
