/*
 * Turns an object graph into Lua table-constructor text that LuaTextReader can read back.
 * WriteObject dispatches on the runtime type and recurses through dictionaries, lists and arrays,
 * and through the public instance fields of other objects. Registered Unity struct types are
 * written as constructor calls instead. m_Level is shared indentation state: it rises on each "{"
 * and falls on each "}", and controls the padding before each entry line. One instance holds one
 * buffer, and Write returns everything appended to it so far.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

internal class LuaTextWriter
{
    private delegate void OnSerializeCallback(StringBuilder dest, object value);

    /// <summary>
    /// Exact runtime types mapped to writers whose output names match LuaTextReader's constructor
    /// table.
    /// </summary>
    private Dictionary<Type, OnSerializeCallback> m_Functions =
        new Dictionary<Type, OnSerializeCallback>
        {
            { typeof(UnityEngine.Color), OnSerializeColor },
            { typeof(UnityEngine.Color32), OnSerializeColor32 },
            { typeof(UnityEngine.Rect), OnSerializeRect },
            { typeof(UnityEngine.Bounds), OnSerializeBounds },
            { typeof(UnityEngine.Plane), OnSerializePlane },
            { typeof(UnityEngine.Ray), OnSerializeRay },
            { typeof(UnityEngine.Ray2D), OnSerializeRay2D },
            { typeof(UnityEngine.Vector2), OnSerializeVector2 },
            { typeof(UnityEngine.Vector3), OnSerializeVector3 },
            { typeof(UnityEngine.Vector4), OnSerializeVector4 },
            { typeof(UnityEngine.Quaternion), OnSerializeQuaternion },
            { typeof(UnityEngine.Matrix4x4), OnSerializeMatrix4 },
        };

    /// <summary>
    /// Number of spaces per nesting level.
    /// </summary>
    private const int PADDING_N = 2;

    private int m_Level;
    private StringBuilder m_Buffer;

    public LuaTextWriter()
    {
        m_Buffer = new StringBuilder();
        m_Level = 0;
    }

    public string Write(object value)
    {
        WriteObject(value);
        return m_Buffer.ToString();
    }

    private void WriteObject(object value)
    {
        if (value == null)
        {
            WriteNil();
            return;
        }

        var type = value.GetType();

        // Enum is tested first so enums are never caught by the numeric branches below;
        // dictionaries are tested before lists.
        if (type.IsEnum)
        {
            WriteEnum(value);
        }
        else if (typeof(IDictionary).IsAssignableFrom(type))
        {
            WriteMapping(value);
        }
        else if (typeof(IList).IsAssignableFrom(type))
        {
            WriteArray(value);
        }
        else if (type.IsArray)
        {
            WriteArray(value);
        }
        else if (type == typeof(bool))
        {
            WriteBool((bool)value);
        }
        else if (type == typeof(sbyte))
        {
            WriteInt8((sbyte)value);
        }
        else if (type == typeof(short))
        {
            WriteInt16((short)value);
        }
        else if (type == typeof(int))
        {
            WriteInt32((int)value);
        }
        else if (type == typeof(long))
        {
            WriteInt64((long)value);
        }
        else if (type == typeof(byte))
        {
            WriteUInt8((byte)value);
        }
        else if (type == typeof(ushort))
        {
            WriteUInt16((ushort)value);
        }
        else if (type == typeof(uint))
        {
            WriteUInt32((uint)value);
        }
        else if (type == typeof(ulong))
        {
            WriteUInt64((ulong)value);
        }
        else if (type == typeof(float))
        {
            WriteReal32((float)value);
        }
        else if (type == typeof(double))
        {
            WriteReal64((double)value);
        }
        else if (type == typeof(string))
        {
            WriteString((string)value);
        }
        else if (type == typeof(char))
        {
            // A char is written as a one-character string, which the reader turns back into a char
            // when the target type is char.
            WriteChar((char)value);
        }
        else
        {
            WriteUserObject(value);
        }
    }

    private void WriteEnum(object value)
    {
        var enumType = value.GetType();
        // Written as TypeName.ValueName. A value with no named member, such as a combination of
        // flags, is written as its number.
        var valueName = Enum.GetName(enumType, value);
        if (valueName == null)
            m_Buffer.Append(Enum.Format(enumType, value, "D"));
        else
            m_Buffer.AppendFormat("{0}.{1}", enumType.Name, valueName);
    }

    private void WriteMapping(object value)
    {
        // Each entry goes on its own indented line as [key] = value, with a trailing comma, e.g. a
        // map from 1 to "a" at level 0 gives {, then a line with two spaces and [1] = "a", then }.
        var iter = ((IDictionary)value).GetEnumerator();
        WriteObjectOpen();
        WriteNewLine();
        while (iter.MoveNext())
        {
            PaddingWhiteSpace();
            WriteSquareBracketLeft();
            WriteObject(iter.Key);
            WriteSquareBracketRight();
            WriteWhiteSpace();
            WriteAssign();
            WriteWhiteSpace();
            WriteObject(iter.Value);
            WriteComma();
            WriteNewLine();
        }

        WriteObjectClose();
    }

    private void WriteArray(object value)
    {
        var iter = ((IEnumerable)value).GetEnumerator();
        WriteObjectOpen();
        WriteNewLine();
        while (iter.MoveNext())
        {
            PaddingWhiteSpace();
            WriteObject(iter.Current);
            WriteComma();
            WriteNewLine();
        }
        WriteObjectClose();
    }

    private void WriteUserObject(object value)
    {
        var type = value.GetType();
        OnSerializeCallback callback;
        // The lookup matches the exact runtime type only, so a subclass of a registered type falls
        // through to the field-based branch.
        if (m_Functions.TryGetValue(type, out callback))
        {
            callback(m_Buffer, value);
        }
        else
        {
            // GetFields returns public fields, both static and instance; the check below keeps
            // only instance fields, and properties are not written.
            var fields = type.GetFields();
            WriteObjectOpen();
            WriteNewLine();
            foreach (var field in fields)
            {
                if (field.IsPublic && !field.IsStatic)
                {
                    PaddingWhiteSpace();
                    WriteSquareBracketLeft();
                    // The field name is written as a quoted string key, which ReadClass reads back
                    // as a string and looks up by name.
                    WriteString(field.Name);
                    WriteSquareBracketRight();
                    WriteWhiteSpace();
                    WriteAssign();
                    WriteWhiteSpace();
                    WriteObject(field.GetValue(value));
                    WriteComma();
                    WriteNewLine();
                }
            }
            WriteObjectClose();
        }
    }

    private void WriteNil()
    {
        m_Buffer.Append("nil");
    }

    private void WriteBool(bool value)
    {
        m_Buffer.Append(value ? "true" : "false");
    }

    private void WriteChar(char value)
    {
        WriteString(value.ToString());
    }

    private void WriteInt8(sbyte value)
    {
        m_Buffer.Append(value);
    }

    private void WriteInt16(short value)
    {
        m_Buffer.Append(value);
    }

    private void WriteInt32(int value)
    {
        m_Buffer.Append(value);
    }

    private void WriteInt64(long value)
    {
        m_Buffer.Append(value);
    }

    private void WriteUInt8(byte value)
    {
        m_Buffer.Append(value);
    }

    private void WriteUInt16(ushort value)
    {
        m_Buffer.Append(value);
    }

    private void WriteUInt32(uint value)
    {
        m_Buffer.Append(value);
    }

    private void WriteUInt64(ulong value)
    {
        m_Buffer.Append(value);
    }

    private void WriteReal32(float value)
    {
        // Invariant culture keeps '.' as the decimal point, so a comma locale does not write 1.5 as
        // "1,5", which the reader would split.
        m_Buffer.Append(value.ToString(CultureInfo.InvariantCulture));
    }

    private void WriteReal64(double value)
    {
        m_Buffer.Append(value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Quotes, backslashes and control characters are escaped the way LuaLexer reads them back.
    /// </summary>
    private void WriteString(string value)
    {
        m_Buffer.Append('"');
        foreach (var ch in value)
        {
            switch (ch)
            {
                case '"':
                case '\\':
                    m_Buffer.Append('\\').Append(ch);
                    break;
                case '\n':
                    m_Buffer.Append("\\n");
                    break;
                case '\r':
                    m_Buffer.Append("\\r");
                    break;
                case '\t':
                    m_Buffer.Append("\\t");
                    break;
                default:
                    // Other control characters become a three-digit decimal escape, e.g. character
                    // 1 is written as \001.
                    if (ch < ' ')
                        m_Buffer.AppendFormat("\\{0:D3}", (int)ch);
                    else
                        m_Buffer.Append(ch);
                    break;
            }
        }
        m_Buffer.Append('"');
    }

    private void WriteObjectOpen()
    {
        m_Buffer.Append('{');
        ++m_Level;
    }

    private void WriteObjectClose()
    {
        // The level drops before padding, so the closing brace lines up with the line that opened
        // the table rather than with its entries.
        --m_Level;
        PaddingWhiteSpace();
        m_Buffer.Append('}');
    }

    private void WriteWhiteSpace()
    {
        m_Buffer.Append(' ');
    }

    private void WriteComma()
    {
        m_Buffer.Append(',');
    }

    private void WriteColon()
    {
        m_Buffer.Append(':');
    }

    private void WriteSemiColon()
    {
        m_Buffer.Append(';');
    }

    private void WriteAssign()
    {
        m_Buffer.Append('=');
    }

    private void WriteSquareBracketLeft()
    {
        m_Buffer.Append('[');
    }

    private void WriteSquareBracketRight()
    {
        m_Buffer.Append(']');
    }

    private void WriteNewLine()
    {
        // Each entry line ends with CR LF.
        m_Buffer.Append('\r').Append('\n');
    }

    private void PaddingWhiteSpace()
    {
        // Each level adds PADDING_N spaces, so an entry two tables deep is indented by four
        // spaces.
        for (var i = 0; i < m_Level; ++i)
        {
            for (var j = 0; j < PADDING_N; ++j)
            {
                WriteWhiteSpace();
            }
        }
    }

    private static void OnSerializeColor(StringBuilder dest, object value)
    {
        var color = (UnityEngine.Color)value;
        dest.AppendFormat(CultureInfo.InvariantCulture, "Color({0}, {1}, {2}, {3})", color.r, color.g, color.b, color.a);
    }

    private static void OnSerializeColor32(StringBuilder dest, object value)
    {
        var color = (UnityEngine.Color32)value;
        // Color32 components are bytes and are written as whole numbers from 0 to 255.
        dest.AppendFormat("Color32({0}, {1}, {2}, {3})", color.r, color.g, color.b, color.a);
    }

    private static void OnSerializeRect(StringBuilder dest, object value)
    {
        var rect = (UnityEngine.Rect)value;
        // Position and size give x, y, width and height, the order of the reader's new Rect
        // arguments.
        dest.AppendFormat(CultureInfo.InvariantCulture, "Rect({0}, {1}, {2}, {3})",
            rect.position.x, rect.position.y, rect.size.x, rect.size.y);
    }

    private static void OnSerializeBounds(StringBuilder dest, object value)
    {
        // Written as center and size, the arguments of new Bounds(center, size) in the reader.
        var bound = (UnityEngine.Bounds)value;
        dest.AppendFormat(CultureInfo.InvariantCulture, "Bounds({0}, {1}, {2}, {3}, {4}, {5})",
                bound.center.x, bound.center.y, bound.center.z, bound.size.x, bound.size.y, bound.size.z);
    }

    private static void OnSerializePlane(StringBuilder dest, object value)
    {
        var plane = (UnityEngine.Plane)value;
        // The normal's three components and then the distance match the reader's new Plane(normal,
        // distance).
        dest.AppendFormat(CultureInfo.InvariantCulture, "Plane({0}, {1}, {2}, {3})",
            plane.normal.x, plane.normal.y, plane.normal.z, plane.distance);
    }

    private static void OnSerializeRay(StringBuilder dest, object value)
    {
        var ray = (UnityEngine.Ray)value;
        // Origin and then direction, in the reader's new Ray(origin, direction) order.
        dest.AppendFormat(CultureInfo.InvariantCulture, "Ray({0}, {1}, {2}, {3}, {4}, {5})",
            ray.origin.x, ray.origin.y, ray.origin.z, ray.direction.x, ray.direction.y, ray.direction.z);
    }

    private static void OnSerializeRay2D(StringBuilder dest, object value)
    {
        var ray = (UnityEngine.Ray2D)value;
        dest.AppendFormat(CultureInfo.InvariantCulture, "Ray2D({0}, {1}, {2}, {3})",
            ray.origin.x, ray.origin.y, ray.direction.x, ray.direction.y);
    }

    private static void OnSerializeVector2(StringBuilder dest, object value)
    {
        var vector = (UnityEngine.Vector2)value;
        dest.AppendFormat(CultureInfo.InvariantCulture, "Vector2({0}, {1})", vector.x, vector.y);
    }

    private static void OnSerializeVector3(StringBuilder dest, object value)
    {
        var vector = (UnityEngine.Vector3)value;
        dest.AppendFormat(CultureInfo.InvariantCulture, "Vector3({0}, {1}, {2})", vector.x, vector.y, vector.z);
    }

    private static void OnSerializeVector4(StringBuilder dest, object value)
    {
        var vector = (UnityEngine.Vector4)value;
        dest.AppendFormat(CultureInfo.InvariantCulture, "Vector4({0}, {1}, {2}, {3})", vector.x, vector.y, vector.z, vector.w);
    }

    private static void OnSerializeQuaternion(StringBuilder dest, object value)
    {
        var q = (UnityEngine.Quaternion)value;
        dest.AppendFormat(CultureInfo.InvariantCulture, "Quaternion({0}, {1}, {2}, {3})", q.x, q.y, q.z, q.w);
    }

    private static void OnSerializeMatrix4(StringBuilder dest, object value)
    {
        var m = (UnityEngine.Matrix4x4)value;
        dest.Append("Matrix4(");
        // The matrix is written row by row, m00 to m33, with a comma and a space after each value
        // except the last.
        dest.AppendFormat(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}, ", m.m00, m.m01, m.m02, m.m03);
        dest.AppendFormat(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}, ", m.m10, m.m11, m.m12, m.m13);
        dest.AppendFormat(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}, ", m.m20, m.m21, m.m22, m.m23);
        dest.AppendFormat(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", m.m30, m.m31, m.m32, m.m33);
        dest.Append(")");
    }
}
