/*
 * Builds and parses socket frames: a 16-bit magic value, a 32-bit timestamp and a 32-bit body
 * length, then the body. An instance is either a writer over its own MemoryStream, from the
 * parameterless constructor, or a reader over a caller's BinaryReader. On the reader side
 * ReadHeader must come before ReadBody, because the body length comes from the header it stores.
 */
using System;
using System.IO;
using System.Text;
using Endian;
using UnityEngine;

public class NetBuffer
{
	/// <summary>
	/// Limit for a whole frame; a body may use at most MAX_LENGTH - HeadSize, that is 1048576 - 10
	/// = 1048566 bytes.
	/// </summary>
	public const int MAX_LENGTH = 1024 * 1024;
	public static ushort MAGIC_HEADER;

	private static BigEndianBitConverter bigEndianConverter = new BigEndianBitConverter();

	private MemoryStream stream;
	private BinaryWriter writer;
	private BinaryReader reader;
	private MessageHead header;

	static NetBuffer()
	{
		MAGIC_HEADER = bigEndianConverter.ToUInt16(new byte[] { 0x4D, 0x5A }, 0);
	}

	public NetBuffer()
	{
		stream = new MemoryStream();
		writer = new BinaryWriter(stream);
	}

	public NetBuffer(BinaryReader reader)
	{
		this.reader = reader;
	}

	public void Close()
	{
		if (writer != null) writer.Close();
		if (reader != null) reader.Close();
		if (stream != null) stream.Close();

		writer = null;
		reader = null;
		stream = null;
	}

	public MessageHead ReadHeader()
	{
		// The magic value goes through BinaryReader directly, while timestamp and length are
		// decoded with the big-endian converter, matching how WritePacket writes them.
		var magicHead = reader.ReadUInt16();
		if (magicHead != MAGIC_HEADER)
		{
			Debug.LogError("Invalid msg header");
			// The two magic bytes are already consumed when this returns null.
			return null;
		}
		var timestamp = bigEndianConverter.ToUInt32(reader.ReadBytes(4), 0);
		var length = bigEndianConverter.ToUInt32(reader.ReadBytes(4), 0);
		if (length > (uint)(MAX_LENGTH - MessageHead.HeadSize))
		{
			Debug.LogErrorFormat("Message length({0}) is too long", length);
			return null;
		}
		header = new MessageHead();
		header.MagicHead = magicHead;
		header.TimeStamp = timestamp;
		header.Length = length;
		return header;
	}

	public byte[] ReadBody()
	{
		// Uses the length stored by the last ReadHeader; BinaryReader returns fewer bytes if the
		// stream ends early.
		return reader.ReadBytes((int)header.Length);
	}

	public void WritePacket(byte[] buffer)
	{
		// The timestamp is always written as 0.
		var timestamp = (uint)0;
		// An oversized body is logged and nothing is written, leaving the stream unchanged.
		if (buffer.Length > (MAX_LENGTH - MessageHead.HeadSize))
		{
			Debug.LogErrorFormat("Message length({0} is too long", buffer.Length);
			return;
		}
		var length = (uint)buffer.Length;

		writer.Write(MAGIC_HEADER);
		writer.Write(bigEndianConverter.GetBytes(timestamp));
		writer.Write(bigEndianConverter.GetBytes(length));
		writer.Write(buffer);
	}

	public void WritePacket(string msg)
	{
		var timestamp = (uint)0;
		var buffer = System.Text.Encoding.UTF8.GetBytes(msg);
		if (buffer.Length > (MAX_LENGTH - MessageHead.HeadSize))
		{
			Debug.LogErrorFormat("Message length({0} is too long", buffer.Length);
			return;
		}
		var length = (uint)buffer.Length;

		writer.Write(MAGIC_HEADER);
		writer.Write(bigEndianConverter.GetBytes(timestamp));
		writer.Write(bigEndianConverter.GetBytes(length));
		writer.Write(buffer);
	}

	/// <summary>
	/// Returns everything written so far, so several WritePacket calls produce back-to-back frames.
	/// </summary>
	public byte[] ToBytes()
	{
		if (writer == null)
		{
			Debug.LogErrorFormat("Can not call ToBytes when writer is null");
			return null;
		}
		return stream.ToArray();
	}

	public void Flush()
	{
		if (writer != null) writer.Flush();
	}

	public class MessageHead
	{
		public UInt16 MagicHead = 0;
		public UInt32 TimeStamp = 0;
		public UInt32 Length = 0;

		/// <summary>
		/// 2 + 4 + 4 = 10 bytes.
		/// </summary>
		public static int HeadSize = (sizeof(UInt16) + sizeof(UInt32) * 2);
	}
}
