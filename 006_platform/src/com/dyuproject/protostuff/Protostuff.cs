/*
 * Encodes message objects in the protobuf wire format. ProtobufIOUtil casts the schema to
 * RuntimeSchema<T>, so any other Schema<T> implementation fails the cast. It then hands a fresh
 * ProtobufOutput to the schema's Mapping, whose field writes each append a tag varint and a
 * payload to one MemoryStream that ToArray returns. Tag marks fields with a number and an optional
 * alias, and LinkedBuffer only enforces a minimum size of 256.
 */
using System;
using System.IO;

namespace com.dyuproject.protostuff
{
	[System.AttributeUsage(AttributeTargets.Field)]
	public sealed class Tag : Attribute
	{

		private readonly int value;

		public string alias = "";

		public Tag(int value)
		{
			this.value = value;
		}

		public int Value()
		{
			return value;
		}
	}

	public sealed class LinkedBuffer
	{

		public const int DEFAULT_BUFFER_SIZE = 512;

		private readonly int size;

		private LinkedBuffer(int size)
		{
			this.size = size;
		}

		public static LinkedBuffer Allocate(int size)
		{
			if (size < 256)
			{
				throw new System.ArgumentException("MIN_BUFFER_SIZE: 256");
			}
			return new LinkedBuffer(size);
		}

		public LinkedBuffer Clear()
		{
			return this;
		}
	}

	public static class ProtobufIOUtil {
		public static byte[] ToByteArray<T>(T message, Schema<T> schema, LinkedBuffer buffer)
		{
			ProtobufOutput output = new ProtobufOutput();
			((com.dyuproject.protostuff.runtime.RuntimeSchema<T>)schema).Mapping.WriteTo(output, message);
			return output.ToArray();
		}
	}

	sealed class ProtobufOutput {

		private readonly MemoryStream bytes = new MemoryStream();

		internal const int WIRETYPE_VARINT = 0;
		internal const int WIRETYPE_FIXED64 = 1;
		internal const int WIRETYPE_LENGTH_DELIMITED = 2;
		internal const int WIRETYPE_FIXED32 = 5;

		internal byte[] ToArray() {
			return bytes.ToArray ();
		}

		private void Tag(int fieldNumber, int wireType)
		{
			// The field number fills the upper bits and the wire type the low three: field 3 with
			// WIRETYPE_LENGTH_DELIMITED gives (3 << 3) | 2 = 26, a single byte.
			WriteRawVarInt32((fieldNumber << 3) | wireType);
		}

		internal void WriteRawVarInt32(int value)
		{
			uint actual = (uint)value;
			// Emits seven bits per byte, low group first, with the high bit set on every byte but
			// the last; 300 becomes 0xAC then 0x02.
			while (actual >= 0x80) {
				bytes.WriteByte((byte)(actual | 0x80));
				actual >>= 7;
			}
			bytes.WriteByte((byte) actual);
		}

		internal void WriteRawVarInt64(long value)
		{
			ulong actual = (ulong)value;
			while (actual >= 0x80) {            
				bytes.WriteByte((byte)(actual | 0x80));
				actual >>= 7;
			}
			bytes.WriteByte((byte) actual);
		}

		internal void WriteInt32(int fieldNumber, int value)
		{
			Tag(fieldNumber, WIRETYPE_VARINT);

			// Negative values take the 64-bit path so they are sign-extended: -1 takes ten bytes
			// here, while WriteUInt32 writes the same -1 in five.
			if (value >= 0)
				WriteRawVarInt32(value);
			else
				WriteRawVarInt64(value);
		}

		internal void WriteUInt32(int fieldNumber, int value)
		{
			Tag(fieldNumber, WIRETYPE_VARINT);
			WriteRawVarInt32(value);
		}

		internal void WriteInt64(int fieldNumber, long value)
		{
			Tag(fieldNumber, WIRETYPE_VARINT);
			WriteRawVarInt64(value);
		}

		internal void WriteBool(int fieldNumber, bool value)
		{
			Tag(fieldNumber, WIRETYPE_VARINT);
			bytes.WriteByte(value ? (byte)1 : (byte)0);
		}

		internal void WriteFixed32(int fieldNumber, int value)
		{
			Tag(fieldNumber, WIRETYPE_FIXED32);
			bytes.Write(BitConverter.GetBytes(value), 0, 4);
		}

		internal void WriteFixed64(int fieldNumber, long value)
		{
			Tag(fieldNumber, WIRETYPE_FIXED64);
			bytes.Write(BitConverter.GetBytes (value), 0, 8);
		}

		internal void WriteBytes(int fieldNumber, byte[] value)
		{
			Tag(fieldNumber, WIRETYPE_LENGTH_DELIMITED);
			WriteRawVarInt32(value.Length);
			bytes.Write(value, 0, value.Length);
		}

		internal void WriteString(int fieldNumber, string value)
		{
			// The length prefix counts UTF-8 bytes, not characters, so a two-byte character adds
			// two to it.
			WriteBytes(fieldNumber, System.Text.Encoding.UTF8.GetBytes (value));
		}
	}
}
