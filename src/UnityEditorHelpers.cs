/*
 * GetAssetsOfType creates a new list, passes it with the filter and folders to
 * GetAssetsOfTypeNonAlloc, and returns that list.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnityEditorHelpers
{
	public static List<T> GetAssetsOfType<T>(string filter, string[] folders) where T : Object
	{
		List<T> list = new List<T>();
		GetAssetsOfTypeNonAlloc(list, filter, folders);
		return list;
	}

	public static void GetAssetsOfTypeNonAlloc<T>(List<T> assets, string filter, string[] folders) where T : Object
	{
	}
}
