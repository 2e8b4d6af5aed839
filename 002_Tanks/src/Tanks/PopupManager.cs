using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tanks
{
    /// <summary>
	/// 
	/// Popup manager.
	/// 
	/// Manages all UI popups on main and battle scenes.
	/// Use Type as a key in dictionary.
	// Because each popup can be opened only once.
	/// 
    /// </summary>
	public class PopupManager
	{
		// popup dictionary: popup type as a key
		private static Dictionary<Type, UIMenu> currentPopups = new Dictionary<Type, UIMenu>();

		/// <summary>
		/// Adds the popup to the list.
		/// </summary>
		/// <param name="popup">Popup.</param>
		public static void AddPopup(UIMenu popup)
		{
			currentPopups.Add(popup.GetType(), popup);
		}

		/// <summary>
		/// Determines whether current popups list contains any popups.
		/// </summary>
		/// <returns><c>true</c> if any popup with specified type is contained in the dictionary; otherwise, <c>false</c>.</returns>
		public static bool HasPopup()
		{
			return currentPopups.Count > 0;
		}

		/// <summary>
		/// Determines whether current popups dictionary contains the specified type.
		/// </summary>
		/// <returns><c>true</c> if popup with specified type is contained in the dictionary; otherwise, <c>false</c>.</returns>
		/// <param name="type">Popup type.</param>
		public static bool HasPopup(Type type)
		{
			return currentPopups.ContainsKey(type);
		}

		/// <summary>
		/// Determines whether current popups dictionary contains the specified type.
		/// </summary>
		/// <returns><c>true</c> if popup with specified type is contained in the dictionary; otherwise, <c>false</c>.</returns>
		/// <param name="type">Popup type.</param>
		/// <param name="instance">Popup instance if exists.</param>
		public static bool HasPopup(Type type, out UIMenu instance)
		{
			return currentPopups.TryGetValue(type, out instance);
		}

		/// <summary>
		/// Removes the popup of the defined type.
		/// </summary>
		/// <returns><c>true</c> if popup existed in the dictionary; otherwise, <c>false</c>.</returns>
		/// <param name="type">Popup type.</param>
		public static bool RemovePopup(Type type)
		{
			return currentPopups.Remove(type);
		}

		/// <summary>
		/// Close popup and removes it from the dictionary.
		/// </summary>
		/// <returns><c>true</c>, if popup was closed, <c>false</c> otherwise.</returns>
		/// <param name="type">Popup type.</param>
		public static bool ClosePopup(Type type)
		{
			if (!currentPopups.ContainsKey(type)) return false;
			currentPopups[type].Close();
			return RemovePopup(type);
		}

		/// <summary>
		/// Closes the all popups.
		/// </summary>
		public static void CloseAll()
		{
			if (currentPopups.Count > 0)
			{
				var popups = currentPopups.Values;
				foreach (var popup in popups)
				{
					if (popup != null) popup.ClosePopup();
				}
			}
			currentPopups.Clear();
		}
	}
}
