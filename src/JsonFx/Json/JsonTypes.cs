/*
 * Declares the JSON library's extension points. Reader and writer interfaces are found through
 * providers by header strings or file extension. It also gives a hook for types that read and
 * write themselves, internal token kinds, and a per-type write delegate.
 */
using System;
using System.IO;
using System.Text;

namespace JsonFx.Json
{
    public interface IDataReader
    {
        string ContentType { get; }

        object Deserialize(TextReader input, Type data);
    }

    public interface IDataReaderProvider
    {
        IDataReader Find(string contentTypeHeader);
    }

    public interface IDataWriter
    {
        Encoding ContentEncoding { get; }

        string ContentType { get; }

        string FileExtension { get; }

        void Serialize(TextWriter output, object data);
    }

    public interface IDataWriterProvider
    {
        IDataWriter DefaultDataWriter { get; }

        IDataWriter Find(string extension);

        IDataWriter Find(string acceptHeader, string contentTypeHeader);
    }

    /// <summary>
    /// Implementers read and write their own content through the given JsonReader and JsonWriter.
    /// </summary>
    public interface IJsonSerializable
    {
        void ReadJson(JsonReader reader);

        void WriteJson(JsonWriter writer);
    }

    internal enum JsonToken
    {
        /// <summary>
        /// End is zero, so a default JsonToken reads as End.
        /// </summary>
        End = 0,
        Undefined = 1,
        Null = 2,
        False = 3,
        True = 4,
        NaN = 5,
        PositiveInfinity = 6,
        NegativeInfinity = 7,
        Number = 8,
        String = 9,
        ArrayStart = 10,
        ArrayEnd = 11,
        ObjectStart = 12,
        ObjectEnd = 13,
        NameDelim = 14,
        ValueDelim = 15,
        UnquotedName = 16,
    }

    public delegate void WriteDelegate<T>(JsonWriter writer, T value);
}
