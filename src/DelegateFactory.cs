/*
 * Maps delegate types to builders that wrap a LuaFunction in a C# delegate. Init must run before
 * CreateDelegate because Init fills the table, and CreateDelegate throws a LuaException for any
 * type that has no builder.
 */
using System;
using System.Collections.Generic;
using LuaInterface;

/// <summary>
/// Makes C# delegates that call Lua functions, for the delegate types Lua hands to C#.
/// </summary>
public static class DelegateFactory
{
    public delegate Delegate DelegateCreate(LuaFunction func);

    public static Dictionary<Type, DelegateCreate> dict = new Dictionary<Type, DelegateCreate>();

    public static void Init()
    {
        // Clearing first lets Init run again without leftover entries; anything else added to the
        // public dict before this call is lost.
        dict.Clear();
        // Each wrapper passes the delegate's arguments to func.Call and drops whatever the call
        // returns.
        dict[typeof(Action)] = func => new Action(() => func.Call());
        dict[typeof(Action<string>)] = func => new Action<string>(arg => func.Call(arg));
        dict[typeof(ResourceManager.OnResourceLoaded)] = func => new ResourceManager.OnResourceLoaded(asset => func.Call(asset));
    }

    public static Delegate CreateDelegate(Type t, LuaFunction func)
    {
        DelegateCreate create;
        if (!dict.TryGetValue(t, out create))
        {
            throw new LuaException(string.Format("Delegate {0} not register", t.FullName));
        }
        return create(func);
    }
}
