/*
 * Path helpers that use '/' as the separator: joining, parent and relative paths, file names,
 * directory creation, listing and copying. Listing results are normalized from '\' to '/', so the
 * string functions that search for '/' work on them.
 */
using System.Collections.Generic;
using System.IO;
using Logger = UnityEngine.Debug;

public class PathUtil
{
	public static string Combine(string path0, string path1)
	{
		// Plain join with no separator trimming, so "a/" and "b" give "a//b".
		return string.Format("{0}/{1}", path0, path1);
	}

	public static void CheckAndCreateDirectory(string path, bool overwrite = false)
	{
		if (Directory.Exists(path))
		{
			if (!overwrite)
			{
				return;
			}
			// With overwrite, an existing directory is deleted with all its contents and then
			// recreated empty.
			Directory.Delete(path, true);
		}
		CreateDirectoryRecursively(path);
	}

	/// <summary>
	/// Walks up from path collecting missing levels, then creates them top-down. For "a/b/c" with
	/// only "a" present, stack holds "a/b/c" and "a/b", so "a/b" is made before "a/b/c". A path
	/// without '/' is pushed alone.
	/// </summary>
	public static void CreateDirectoryRecursively(string path)
	{
		var stack = new List<string>();
		while (!Directory.Exists(path))
		{
			stack.Add(path);
			var pos = path.LastIndexOf('/');
			if (pos < 0)
			{
				break;
			}
			path = path.Substring(0, pos);
		}
		for (int i = stack.Count - 1; i >= 0; -- i)
		{
			Directory.CreateDirectory(stack[i]);
		}
	}

	/// <summary>
	/// Each level cuts at the previous '/': "a/b/c" gives "a/b" at level 1 and "a" at level 2, and
	/// level 0 returns the path unchanged.
	/// </summary>
	public static string GetParentPath(string path, int level = 1)
	{
		int pos = path.Length;
		for (int i = 0; i < level; ++ i)
		{
			pos = path.LastIndexOf('/', pos - 1);
			if (pos < 0)
			{
				Logger.LogError(string.Format("can't get parent path, path={0}, level={1}", path, level));
				break;
			}
		}
		if (pos == path.Length)
		{
			return path;
		}
		else
		{
			return path.Substring(0, pos);
		}
	}

	public static string GetRelativePath(string rootpath, string abspath)
	{
		// abspath must start with rootpath and have at least one more character. That character is
		// dropped as the separator, so "root" and "root/x/y.txt" give "x/y.txt"; otherwise the
		// result is null.
		var pos = abspath.IndexOf(rootpath);
		if (pos != 0 || abspath.Length < rootpath.Length + 1)
		{
			return null;
		}
		return abspath.Substring(rootpath.Length + 1);
	}

	/// <summary>
	/// With exclusive_ext only the last extension is cut, so "dir/name.tar.gz" gives "name.tar".
	/// </summary>
	public static string GetFileName(string path, bool exclusive_ext = true)
	{
		int pos;
		if (exclusive_ext)
		{
			pos = path.LastIndexOf('.');
			// Only a dot inside the file name, after its first character, starts the extension.
			if (pos > path.LastIndexOf('/') + 1)
			{
				path = path.Substring(0, pos);
			}
		}
		pos = path.LastIndexOf('/');
		if (pos < 0)
		{
			return path;
		}
		else
		{
			return path.Substring(pos + 1);
		}
	}

	public static string[] GetFiles(string path, string pattern, SearchOption option)
	{
		var file_paths = Directory.GetFiles(path, pattern, option);
		for (int i = 0; i < file_paths.Length; ++ i)
		{
			file_paths[i] = Normalize(file_paths[i]);
		}
		return file_paths;
	}

	public static string[] GetDirectories(string path, string pattern, SearchOption option)
	{
		var file_paths = Directory.GetDirectories(path, pattern, option);
		for (int i = 0; i < file_paths.Length; ++i)
		{
			file_paths[i] = Normalize(file_paths[i]);
		}
		return file_paths;
	}

	public static void CopyFile(string sourceFile, string destFile, bool overwrite = true)
	{
		// Directory.CreateDirectory also creates any missing intermediate levels.
		var dir = PathUtil.GetParentPath(destFile);
		if (!Directory.Exists(dir))
		{
			Directory.CreateDirectory(dir);
		}
		File.Copy(sourceFile, destFile, overwrite);
	}

	/// <summary>
	/// The listed paths are normalized, so sourceDir must be written with '/' for GetRelativePath
	/// to find it at their start. Each file is copied to the same relative path under destDir,
	/// overwriting.
	/// </summary>
	public static void CopyFiles(string sourceDir, string destDir, string pattern = "*.*", SearchOption option = SearchOption.AllDirectories)
	{
		var sources = PathUtil.GetFiles(sourceDir, pattern, option);
		for (int i = 0; i < sources.Length; ++ i)
		{
			var rel = PathUtil.GetRelativePath(sourceDir, sources[i]);
			var destfile = PathUtil.Combine(destDir, rel);
			CopyFile(sources[i], destfile);
		}
	}

	public static string Normalize(string path)
	{
		return path.Replace("\\", "/");
	}
}
