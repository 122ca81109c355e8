/// <summary>
/// Converts values to Lua text with LuaTextWriter and parses them back with LuaTextReader.
/// </summary>
public class LuaFile
{
    public static string SaveTo(object value)
    {
        LuaTextWriter ltw = new LuaTextWriter();
        return ltw.Write(value);
    }

    public static T RestoreFrom<T>(string content)
    {
        LuaTextReader ltr = new LuaTextReader(content);
        return ltr.Read<T>();
    }
}
