/*
 * Helpers for Lua scripts: listing script names in a Lua asset folder, finding a named descendant
 * transform, and passing hotfix code to the Lua resource loader.
 */
using System.IO;
using LuaInterface;

using System.Collections.Generic;
using UnityEngine;

public class LuaUtil
{
	public static string[] GetLuaFiles(string dir)
	{
		var files = ResourceManager.GetLuaFiles(string.Format("Assets/Media/{0}/{1}", LuaConst.assetsDir, dir));
		List<string> names = new List<string>();
		foreach (var file in files)
		{
			// PathUtil.GetFileName already drops the folder and the extension, so a file
			// ".../ui/main.lua" yields "main".
			var name = Path.GetFileName(PathUtil.GetFileName(file));
			if (name.EndsWith(".lua"))
			{
				name = name.Replace(".lua", string.Empty);
			}
			names.Add(name);
		}
		return names.ToArray();
	}

	public static Transform Find(Transform tf, string name, bool includeInactive = false)
	{
		// GetComponentsInChildren includes tf itself, so tf is returned when its own name matches.
		// Otherwise the first match in the returned order wins, and inactive objects are skipped
		// unless includeInactive is true.
		var trans_array = tf.GetComponentsInChildren<Transform>(includeInactive);
		for (int i = 0; i < trans_array.Length; ++i)
		{
			if (trans_array[i].name == name)
			{
				return trans_array[i];
			}
		}
		return null;
	}

	public static void SetHotfix(string path, string code)
	{
		(LuaFileUtils.Instance as LuaResLoader).SetHotfix(path, code);
	}
}
