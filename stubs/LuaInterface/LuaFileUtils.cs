// Replacement of the tolua runtime: finding Lua files in the search paths on disk.
using System.Collections.Generic;
using System.IO;

namespace LuaInterface
{
    public class LuaFileUtils
    {
        static LuaFileUtils s_Instance;
        readonly List<string> m_SearchPaths = new List<string>();

        public static LuaFileUtils Instance
        {
            get
            {
                if (s_Instance == null) s_Instance = new LuaFileUtils();
                return s_Instance;
            }
            protected set { s_Instance = value; }
        }

        public void AddSearchPath(string path)
        {
            if (!m_SearchPaths.Contains(path)) m_SearchPaths.Add(path);
        }

        /// <summary>
        /// The file (".lua" added when missing) in the first search path that has it, else at the
        /// given path itself; null when there is none.
        /// </summary>
        public virtual byte[] ReadFile(string fileName)
        {
            if (!fileName.EndsWith(".lua")) fileName += ".lua";
            foreach (var dir in m_SearchPaths)
            {
                var path = Path.Combine(dir, fileName);
                if (File.Exists(path)) return File.ReadAllBytes(path);
            }
            return File.Exists(fileName) ? File.ReadAllBytes(fileName) : null;
        }
    }
}
