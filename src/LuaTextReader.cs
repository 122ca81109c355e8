/*
 * Parses Lua table-constructor text back into .NET objects, optionally guided by a target type.
 * The lexer holds a current token that every Read* helper starts on and moves past. Tables become
 * arrays, lists, dictionaries or objects with public fields, chosen by the target type or, when
 * there is none, by the table's shape. A bare name leads either to a registered constructor call
 * such as Vector3(...) or to an enum written as TypeName.ValueName. Most syntax errors are logged
 * through Debug rather than thrown, and reading goes on. The type-lookup caches are static, so all
 * readers share them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class LuaTextReader
{
    private LuaLexer m_Lexer;

    public LuaTextReader(string content)
    {
        m_Lexer = new LuaLexer(content);
        // Primes the lexer so the first token is current before any Read call.
        m_Lexer.Next();
    }

    public T Read<T>()
    {
        return (T)Read(typeof(T));
    }

    public object Read()
    {
        return Read(null);
    }

    /// <summary>
    /// Dispatches on the current token, which the constructor or the previous read left on the
    /// first token of this value; every Read* helper below expects the current token to be its
    /// first one and leaves the lexer on the token after the value.
    /// </summary>
    private object Read(Type type)
    {
        return ReadObject(type);
    }

    /// <summary>
    /// Dispatches on the current token without consuming it. An unexpected token is logged,
    /// consumed and yields null.
    /// </summary>
    private object ReadObject(Type type)
    {
        var luaToken = GetLastToken();
        switch (luaToken)
        {
            case LuaToken.TK_NIL:
                return ReadNil(type);
            case LuaToken.TK_FALSE:
            case LuaToken.TK_TRUE:
                return ReadBool(type);
            case LuaToken.TK_NUMBER:
                return ReadNumber(type);
            case LuaToken.TK_STRING:
                return ReadString(type);
            case LuaToken.TK_NAME:
                return ReadUserObject(type);
            case LuaToken.TK_BRACE_OPEN:
                return ReadTable(type);
            default:
                Debug.LogErrorFormat("Unexpected token({0}) found in line {1}",
                    luaToken, GetCurrentLine());
                Discard();
                return null;
        }
    }

    /// <summary>
    /// nil read as a value type gives its default, e.g. 0 for int; for a reference type or an
    /// untyped read it gives null.
    /// </summary>
    private object GetDefaultValue(Type type)
    {
        if (type == null || !type.IsValueType)
            return null;
        return Activator.CreateInstance(type);
    }

    private object ReadNil(Type type)
    {
        var value = GetDefaultValue(type);
        Discard();
        return value;
    }

    private object ReadBool(Type type)
    {
        var token = GetLastToken();
        Discard();
        // An untyped Read() gives the boolean or number itself.
        if (type == null)
            return token == LuaToken.TK_TRUE;
        return Convert.ChangeType(token == LuaToken.TK_TRUE, type);
    }

    private object ReadNumber(Type type)
    {
        // The lexer yields every number as a double; the requested type comes from a conversion of
        // that double.
        var number = GetLastNumber();
        Discard();
        if (type == null)
            return number;
        // An enum value with no named member is written as its number.
        if (type.IsEnum)
            return Enum.ToObject(type, (long)number);
        // Convert.ChangeType to an integer type rounds to the nearest whole number rather than
        // truncating, so 2.7 read as int gives 3.
        return Convert.ChangeType(number, type);
    }

    private object ReadString(Type type)
    {
        var value = GetLastString();
        Discard();
        // Convert.ToChar needs a string of exactly one character, which is what LuaTextWriter
        // writes for a char.
        if (type == typeof(char))
            return Convert.ToChar(value);
        return value;
    }

    private object ReadUserObject(Type type)
    {
        OnDeserializeCallback callback;
        // The name stays the current token, so each callback starts by consuming it. Any name that
        // is not registered is read as an enum.
        if (s_Functions.TryGetValue(GetLastString(), out callback))
            return callback(this);
        else
            return OnDeserializeEnum(this);
    }

    private object ReadTable(Type type)
    {
        // A table held as object (an element of object[] or a value of an untyped map) is untyped.
        if (type == typeof(object))
            type = null;
        Discard();
        // Reading {} gives an empty instance of the target type; an array needs the length
        // argument 0, and an untyped {} becomes Dictionary<object, object>.
        if (TestDiscardOptional(LuaToken.TK_BRACE_CLOSE)) // {}
        {
            if (type == null)
                type = typeof(Dictionary<object, object>);

            if (type.IsArray)
                return Activator.CreateInstance(type, 0);
            else
                return Activator.CreateInstance(type);
        }
        else
        {
            if (type == null)
            {
                // Without a type, the first entry decides the result: "[" means keyed entries and
                // gives a map, and anything else gives an object[].
                if (TestOptional(LuaToken.TK_SQUARE_BRACKET_LEFT))
                    return ReadMap(typeof(Dictionary<object, object>));
                else
                    return ReadArray(typeof(object[]));
            }
            else
            {
                // IsArray is tested before IList because arrays also implement IList but are built
                // through an ArrayList in ReadArray.
                if (type.IsArray)
                    return ReadArray(type);
                else if (typeof(IDictionary).IsAssignableFrom(type))
                    return ReadMap(type);
                else if (typeof(IList).IsAssignableFrom(type))
                    return ReadArray(type);
                else
                    return ReadClass(type);
            }
        }
    }

    private void GetKeyValueTypes(Type type, out Type keyType, out Type valType)
    {
        // A generic dictionary gives its key and value types; a non-generic one such as Hashtable
        // reads both as untyped objects.
        if (type.IsGenericType)
        {
            var genericTypes = type.GetGenericArguments();
            keyType = genericTypes[0];
            valType = genericTypes[1];
        }
        else
        {
            keyType = typeof(object);
            valType = typeof(object);
        }
    }

    private void GetElementType(Type type, out Type elementType)
    {
        // An array gives its element type, a generic list gives its first type argument, and
        // anything else reads elements untyped.
        if (type.HasElementType)
        {
            elementType = type.GetElementType();
        }
        else if (type.IsGenericType)
        {
            var genericTypes = type.GetGenericArguments();
            elementType = genericTypes[0];
        }
        else
        {
            elementType = typeof(object);
        }
    }

    private object ReadMap(Type type)
    {
        Type keyType, valType;
        GetKeyValueTypes(type, out keyType, out valType);
        var dict = (IDictionary)Activator.CreateInstance(type);
        // The loop runs at least once because ReadTable has already handled the empty {} case.
        // Each entry is "[key] = value" followed by an optional comma.
        do
        {
            TestDiscard(LuaToken.TK_SQUARE_BRACKET_LEFT);
            var key = ReadObject(keyType);
            TestDiscard(LuaToken.TK_SQUARE_BRACKET_RIGHT);
            TestDiscard(LuaToken.TK_ASSIGN);
            var val = ReadObject(valType);
            TestDiscard(LuaToken.TK_COMMA);
            // An entry whose key reads as null, such as [nil], is dropped, since IDictionary.Add
            // does not accept a null key.
            if (key != null)
                dict.Add(key, val);
        }
        while (!TestDiscardTableEnd());

        return dict;
    }

    private object ReadArray(Type type)
    {
        Type elementType;
        GetElementType(type, out elementType);
        IList list;
        // An array's length is not known until "}" is reached, so elements are gathered in an
        // ArrayList and copied to a typed array at the end.
        if (type.IsArray)
            list = new ArrayList();
        else
            list = (IList)Activator.CreateInstance(type);
        do
        {
            var val = ReadObject(elementType);
            TestDiscard(LuaToken.TK_COMMA);
            list.Add(val);
        }
        while (!TestDiscardTableEnd());

        if (type.IsArray)
            return ((ArrayList)list).ToArray(elementType);
        else
            return list;
    }

    /// <summary>
    /// Only public fields found by name are filled. An entry for an unknown or non-public name is
    /// read untyped and skipped.
    /// </summary>
    private object ReadClass(Type type)
    {
        // The target type needs a parameterless constructor for Activator.CreateInstance.
        var obj = Activator.CreateInstance(type);
        do
        {
            TestDiscard(LuaToken.TK_SQUARE_BRACKET_LEFT);
            // Field names are read as string keys, matching the ["name"] = value entries
            // LuaTextWriter writes.
            var name = (string)ReadObject(typeof(string));
            TestDiscard(LuaToken.TK_SQUARE_BRACKET_RIGHT);
            TestDiscard(LuaToken.TK_ASSIGN);
            var field = type.GetField(name);
            var val = ReadObject(field != null ? field.FieldType : null);
            TestDiscard(LuaToken.TK_COMMA);
            if (field != null)
                field.SetValue(obj, val);
        }
        while (!TestDiscardTableEnd());

        return obj;
    }

    private int GetCurrentLine()
    {
        return m_Lexer.GetCurrentLine();
    }

    private LuaToken GetLastToken()
    {
        return m_Lexer.GetLastToken();
    }

    private string GetLastString()
    {
        return m_Lexer.GetLastString();
    }

    private double GetLastNumber()
    {
        return m_Lexer.GetLastNumber();
    }

    private void Discard()
    {
        m_Lexer.Next();
    }

    private bool TestOptional(LuaToken token)
    {
        return m_Lexer.GetLastToken() == token;
    }

    /// <summary>
    /// On a mismatch, the token is logged but not consumed, so the caller reads on from the
    /// unexpected token.
    /// </summary>
    private void TestDiscard(LuaToken token)
    {
        if (TestOptional(token))
        {
            Discard();
            return;
        }
        else
        {
            Debug.LogErrorFormat("Expected token {0}, got {1} in line {2}", token, GetLastToken(),
                GetCurrentLine());
        }
    }

    /// <summary>
    /// Consumes the token only if it matches, and reports whether it did.
    /// </summary>
    private bool TestDiscardOptional(LuaToken token)
    {
        if (TestOptional(token))
        {
            Discard();
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Consumes the "}" that closes a table. Text that ends inside a table ends it too, logged as a
    /// missing "}".
    /// </summary>
    private bool TestDiscardTableEnd()
    {
        if (TestOptional(LuaToken.TK_EOF))
        {
            TestDiscard(LuaToken.TK_BRACE_CLOSE);
            return true;
        }
        return TestDiscardOptional(LuaToken.TK_BRACE_CLOSE);
    }

    private static object OnDeserializeEnum(LuaTextReader reader)
    {
        // Reads TypeName, ".", ValueName, then parses the value name against the enum type that
        // FindType looks up by that name.
        var typeName = reader.GetLastString();
        reader.Discard();
        reader.TestDiscard(LuaToken.TK_DOT);
        var valueName = reader.GetLastString();
        reader.TestDiscard(LuaToken.TK_NAME);
        return Enum.Parse(FindType(typeName, true), valueName);
    }

    /// <summary>
    /// Expects create_object("TypeName") followed by the value, which is read as that type.
    /// </summary>
    private static object OnDeserializeCreateObject(LuaTextReader reader)
    {
        reader.Discard();
        reader.TestDiscard(LuaToken.TK_BRACKET_LEFT);
        var typeName = reader.GetLastString();
        reader.TestDiscard(LuaToken.TK_STRING);
        // The comma between the type name and ")" is optional.
        reader.TestDiscardOptional(LuaToken.TK_COMMA);
        reader.TestDiscard(LuaToken.TK_BRACKET_RIGHT);
        return reader.ReadObject(FindType(typeName, false));
    }

    /// <summary>
    /// Looks the type up by name, or by full name, in the loaded assemblies, once per name.
    /// </summary>
    private static Type FindType(string name, bool isEnum)
    {
        var cache = isEnum ? s_EnumTypes : s_ObjectTypes;
        Type found;
        if (cache.TryGetValue(name, out found))
            return found;
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            // Once a match is found, the remaining assemblies are skipped, so the first match in
            // load order wins.
            if (assembly.IsDynamic || found != null)
                continue;
            foreach (var type in assembly.GetTypes())
            {
                if (type.IsEnum == isEnum && (type.Name == name || type.FullName == name))
                {
                    found = type;
                    break;
                }
            }
        }
        // A name that is not found is cached as null too, so later lookups for it do not scan
        // again.
        cache[name] = found;
        return found;
    }

    private static object OnDeserializeColor(LuaTextReader reader)
    {
        reader.Discard();
        // Each callback consumes the constructor name, then reads its parenthesised,
        // comma-separated arguments, each converted to the listed type, e.g. Color(1, 0.5, 0, 1)
        // gives four floats.
        var n = GetBracketedParameters(reader, typeof(float), typeof(float), typeof(float), typeof(float));
        return new Color((float)n[0], (float)n[1], (float)n[2], (float)n[3]);
    }

    private static object OnDeserializeColor32(LuaTextReader reader)
    {
        reader.Discard();
        var n = GetBracketedParameters(reader, typeof(byte), typeof(byte), typeof(byte), typeof(byte));
        return new Color32((byte)n[0], (byte)n[1], (byte)n[2], (byte)n[3]);
    }

    private static object OnDeserializeRect(LuaTextReader reader)
    {
        reader.Discard();
        var n = GetBracketedParameters(reader, typeof(float), typeof(float), typeof(float), typeof(float));
        return new Rect((float)n[0], (float)n[1], (float)n[2], (float)n[3]);
    }

    private static object OnDeserializeBounds(LuaTextReader reader)
    {
        reader.Discard();
        var n = GetBracketedParameters(reader, typeof(float), typeof(float), typeof(float),
            typeof(float), typeof(float), typeof(float));
        return new Bounds(new Vector3((float)n[0], (float)n[1], (float)n[2]),
            new Vector3((float)n[3], (float)n[4], (float)n[5]));
    }

    private static object OnDeserializePlane(LuaTextReader reader)
    {
        reader.Discard();
        var n = GetBracketedParameters(reader, typeof(float), typeof(float), typeof(float), typeof(float));
        return new Plane(new Vector3((float)n[0], (float)n[1], (float)n[2]), (float)n[3]);
    }

    private static object OnDeserializeRay(LuaTextReader reader)
    {
        reader.Discard();
        var n = GetBracketedParameters(reader, typeof(float), typeof(float), typeof(float),
            typeof(float), typeof(float), typeof(float));
        return new Ray(new Vector3((float)n[0], (float)n[1], (float)n[2]),
            new Vector3((float)n[3], (float)n[4], (float)n[5]));
    }

    private static object OnDeserializeRay2D(LuaTextReader reader)
    {
        reader.Discard();
        var n = GetBracketedParameters(reader, typeof(float), typeof(float), typeof(float), typeof(float));
        return new Ray2D(new Vector2((float)n[0], (float)n[1]), new Vector2((float)n[2], (float)n[3]));
    }

    private static object OnDeserializeVector2(LuaTextReader reader)
    {
        reader.Discard();
        var n = GetBracketedParameters(reader, typeof(float), typeof(float));
        return new Vector2((float)n[0], (float)n[1]);
    }

    private static object OnDeserializeVector3(LuaTextReader reader)
    {
        reader.Discard();
        var n = GetBracketedParameters(reader, typeof(float), typeof(float), typeof(float));
        return new Vector3((float)n[0], (float)n[1], (float)n[2]);
    }

    private static object OnDeserializeVector4(LuaTextReader reader)
    {
        reader.Discard();
        var n = GetBracketedParameters(reader, typeof(float), typeof(float), typeof(float),
            typeof(float));
        return new Vector4((float)n[0], (float)n[1], (float)n[2], (float)n[3]);
    }

    private static object OnDeserializeQuaternion(LuaTextReader reader)
    {
        reader.Discard();
        var n = GetBracketedParameters(reader, typeof(float), typeof(float), typeof(float),
            typeof(float));
        return new Quaternion((float)n[0], (float)n[1], (float)n[2], (float)n[3]);
    }

    private static object OnDeserializeMatrix4(LuaTextReader reader)
    {
        reader.Discard();
        // The sixteen values fill the matrix row by row, m00 to m33, the order in which
        // LuaTextWriter writes them.
        var n = GetBracketedParameters(reader,
            typeof(float), typeof(float), typeof(float), typeof(float),
            typeof(float), typeof(float), typeof(float), typeof(float),
            typeof(float), typeof(float), typeof(float), typeof(float),
            typeof(float), typeof(float), typeof(float), typeof(float));
        Matrix4x4 m;
        m.m00 = (float)n[0]; m.m01 = (float)n[1]; m.m02 = (float)n[2]; m.m03 = (float)n[3];
        m.m10 = (float)n[4]; m.m11 = (float)n[5]; m.m12 = (float)n[6]; m.m13 = (float)n[7];
        m.m20 = (float)n[8]; m.m21 = (float)n[9]; m.m22 = (float)n[10]; m.m23 = (float)n[11];
        m.m30 = (float)n[12]; m.m31 = (float)n[13]; m.m32 = (float)n[14]; m.m33 = (float)n[15];
        return m;
    }

    private static object[] GetBracketedParameters(LuaTextReader reader, params Type[] types)
    {
        reader.TestDiscard(LuaToken.TK_BRACKET_LEFT);
        var result = GetParameters(reader, types);
        reader.TestDiscard(LuaToken.TK_BRACKET_RIGHT);
        return result;
    }

    private static object[] GetParameters(LuaTextReader reader, params Type[] types)
    {
        var len = types.Length;
        var result = new object[len];
        for (var i = 0; i < len; ++i)
        {
            // Commas are expected between arguments but not after the last one.
            result[i] = reader.ReadObject(types[i]);
            if (i != len - 1)
                reader.TestDiscard(LuaToken.TK_COMMA);
        }
        return result;
    }

    private delegate object OnDeserializeCallback(LuaTextReader reader);

    /// <summary>
    /// These keys are the constructor names LuaTextWriter emits; Matrix4x4 is written and read as
    /// "Matrix4".
    /// </summary>
    private static Dictionary<string, OnDeserializeCallback> s_Functions =
        new Dictionary<string, OnDeserializeCallback> {
            { "create_object", OnDeserializeCreateObject },
            { "Color", OnDeserializeColor },
            { "Color32", OnDeserializeColor32 },
            { "Rect", OnDeserializeRect },
            { "Bounds", OnDeserializeBounds },
            { "Plane", OnDeserializePlane },
            { "Ray", OnDeserializeRay },
            { "Ray2D", OnDeserializeRay2D },
            { "Vector2", OnDeserializeVector2 },
            { "Vector3", OnDeserializeVector3 },
            { "Vector4", OnDeserializeVector4 },
            { "Quaternion", OnDeserializeQuaternion },
            { "Matrix4", OnDeserializeMatrix4 }
        };

    private static Dictionary<string, Type> s_EnumTypes = new Dictionary<string, Type> { };
    private static Dictionary<string, Type> s_ObjectTypes = new Dictionary<string, Type>();
}
