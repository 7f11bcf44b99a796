/*
 * Decodes protobuf wire-format data from one byte array by advancing a single cursor.
 * ReadFieldHeader decodes a tag into the current field number and wire type, and the typed Read
 * methods or SkipField then consume that field's value using the stored wire type, so each header
 * is followed by one read or skip. Nested messages are bounded by blockEnd: StartSubItem narrows
 * it to a length-prefixed payload and returns the outer end, which EndSubItem checks and restores.
 * Groups instead raise depth and end at an end-group tag with the matching field number. Varints
 * are decoded in 32- and 64-bit forms that throw rather than truncate oversized values.
 */
using System;
using System.IO;
using System.Text;

namespace CallersBane.Gameplay.Client.Art
{
	/// <summary>
	/// A protobuf wire reader: a caller loops
	/// <see cref="ReadFieldHeader"/>, handles the fields it knows and calls
	/// <see cref="SkipField"/> for the rest, so unknown fields are passed over.
	/// </summary>
	public sealed class ProtoReader
	{
		private readonly byte[] data;
		private int position;
		/// <summary>
		/// End offset of the current (sub)message; it starts at the data length and is swapped by
		/// StartSubItem and restored by EndSubItem.
		/// </summary>
		private int blockEnd;
		/// <summary>
		/// Count of open sub-items; an end-group tag seen while it is zero throws.
		/// </summary>
		private int depth;
		private int fieldNumber;
		/// <summary>
		/// None means no field value is pending; EndGroup stays set until EndSubItem or SkipField
		/// clears it, so ReadFieldHeader keeps returning 0 until then.
		/// </summary>
		private WireType wireType = WireType.None;

		public ProtoReader(byte[] data)
		{
			this.data = data ?? throw new System.ArgumentNullException(nameof(data));
			blockEnd = data.Length;
		}

		/// <summary>
		/// 0 at the end of the (sub)message or at an end-group; otherwise the
		/// number of the next field.
		/// </summary>
		public int ReadFieldHeader()
		{
			if (blockEnd <= position || wireType == WireType.EndGroup)
				return 0;
			if (position >= data.Length)
			{
				// Past the end of the data.
				wireType = WireType.None;
				fieldNumber = 0;
			}
			else
			{
				uint tag = ReadUInt32Variant(false);
				// The low three bits are the wire type and the rest is the field number: tag 0x12
				// (18) gives wire type 2 (String) and field 2.
				wireType = (WireType)(int)(tag & 7);
				fieldNumber = (int)(tag >> 3);
				if (fieldNumber < 1)
					throw new InvalidDataException("Invalid field in source data: " + fieldNumber);
			}

			if (wireType == WireType.EndGroup)
			{
				if (depth <= 0)
					throw new InvalidDataException("Unexpected end-group in source data");
				return 0;
			}
			return fieldNumber;
		}

		/// <returns>a token <see cref="EndSubItem"/> takes: the outer block end, or the negative field number when entering a group</returns>
		public int StartSubItem()
		{
			if (wireType == WireType.StartGroup)
			{
				wireType = WireType.None;
				depth++;
				return -fieldNumber;
			}
			if (wireType != WireType.String)
				throw WireTypeError();
			// The payload starts right after the length varint, so a cursor at 10 with length 5
			// bounds the sub-message to offsets 10 through 14.
			int length = (int)ReadUInt32Variant(false);
			if (length < 0)
				throw new InvalidDataException("negative sub-message length");
			int oldLimit = blockEnd;
			blockEnd = position + length;
			depth++;
			return oldLimit;
		}

		public void EndSubItem(int token)
		{
			if (wireType == WireType.EndGroup)
			{
				if (token >= 0)
					throw new InvalidDataException("group token mismatch");
				if (-token != fieldNumber)
					throw new InvalidDataException("Wrong group was ended");
				wireType = WireType.None;
				depth--;
				return;
			}
			// The restored outer end must not lie before the cursor, and the inner payload must
			// have been consumed exactly to its end.
			if (token < position)
				throw new InvalidDataException("Sub-message not read entirely");
			if (blockEnd != position && blockEnd != int.MaxValue)
				throw new InvalidDataException("Sub-message not read correctly");
			blockEnd = token;
			depth--;
		}

		public short ReadInt16()
		{
			checked
			{
				// The checked cast throws OverflowException for values outside short, such as
				// 40000.
				return (short)ReadInt32();
			}
		}

		/// <summary>
		/// A negative int32 is written as a ten-byte varint, so the Variant case passes
		/// trimNegative to accept it; a Fixed64 value throws unless it fits an int.
		/// </summary>
		public int ReadInt32() =>
			wireType switch
			{
				WireType.Variant => (int)ReadUInt32Variant(true),
				WireType.Fixed32 => (int)ReadFixed32(),
				WireType.Fixed64 => checked((int)ReadInt64()),
				_ => throw WireTypeError(),
			};

		public long ReadInt64() =>
			wireType switch
			{
				WireType.Variant => (long)ReadUInt64Variant(),
				WireType.Fixed32 => ReadInt32(),
				WireType.Fixed64 => (long)ReadFixed64(),
				_ => throw WireTypeError(),
			};

		public float ReadSingle()
		{
			switch (wireType)
			{
				case WireType.Fixed64:
					{
						var value = BitConverter.Int64BitsToDouble((long)ReadFixed64());
						var single = (float)value;
						// A finite double too large for float becomes infinity on the cast, so
						// that case throws instead of returning infinity.
						if (float.IsInfinity(single) && !double.IsInfinity(value))
							throw new OverflowException("double out of float range");
						return single;
					}
				case WireType.Fixed32:
					// The four bytes are reinterpreted as an IEEE single, not converted
					// numerically.
					return BitConverter.ToSingle(BitConverter.GetBytes((int)ReadFixed32()), 0);
				default:
					throw WireTypeError();
			}
		}

		public string ReadString()
		{
			if (wireType != WireType.String)
				throw WireTypeError();
			int length = (int)ReadUInt32Variant(false);
			if (length == 0)
				return "";
			Need(length);
			var text = Encoding.UTF8.GetString(data, position, length);
			position += length;
			return text;
		}

		/// <summary>Passes over the current field's value; a group is read through to its end-group field.</summary>
		public void SkipField()
		{
			switch (wireType)
			{
				case WireType.Fixed32:
					Need(4);
					position += 4;
					break;
				case WireType.Fixed64:
					Need(8);
					position += 8;
					break;
				case WireType.String:
					{
						int length = (int)ReadUInt32Variant(false);
						Need(length);
						position += length;
						break;
					}
				case WireType.Variant:
					ReadUInt64Variant();
					break;
				case WireType.StartGroup:
					{
						int group = fieldNumber;
						// Nested fields are skipped one by one until ReadFieldHeader returns 0,
						// and the end-group tag must carry this group's field number.
						depth++;
						while (ReadFieldHeader() > 0)
							SkipField();
						depth--;
						if (wireType != WireType.EndGroup || fieldNumber != group)
							throw WireTypeError();
						wireType = WireType.None;
						break;
					}
				default:
					throw WireTypeError();
			}
		}

		private void Need(int count)
		{
			if (count < 0 || position + count > data.Length)
				throw new EndOfStreamException("protobuf data ends early");
		}

		private uint ReadFixed32()
		{
			Need(4);
			int value = data[position] | (data[position + 1] << 8) | (data[position + 2] << 16)
				| (data[position + 3] << 24);
			position += 4;
			return (uint)value;
		}

		private ulong ReadFixed64()
		{
			Need(8);
			ulong low = (uint)(data[position] | (data[position + 1] << 8) | (data[position + 2] << 16)
				| (data[position + 3] << 24));
			ulong high = (uint)(data[position + 4] | (data[position + 5] << 8) | (data[position + 6] << 16)
				| (data[position + 7] << 24));
			position += 8;
			return low | (high << 32);
		}

		private uint ReadUInt32Variant(bool trimNegative)
		{
			int pos = position;
			uint result = 0;
			// Four 7-bit groups give 28 bits; bytes 0xAC 0x02 yield 0x2C | (0x02 << 7) = 300.
			for (int shift = 0; shift < 28; shift += 7)
			{
				if (pos >= data.Length)
					throw new EndOfStreamException("protobuf varint ends early");
				uint b = data[pos++];
				result |= (b & 0x7Fu) << shift;
				if ((b & 0x80) == 0)
				{
					position = pos;
					return result;
				}
			}
			// Fifth byte of a 32-bit value.
			if (pos >= data.Length)
				throw new EndOfStreamException("protobuf varint ends early");
			uint last = data[pos];
			result |= last << 28;
			// The fifth byte may add only its low four bits, since 28 + 4 = 32.
			if ((last & 0xF0) == 0)
			{
				position = pos + 1;
				return result;
			}
			// A negative value read as int32: four more 0xFF bytes and a final
			// 0x01, which the low 32 bits discard.
			if (trimNegative && (last & 0xF0) == 0xF0 && data.Length - position >= 10
				&& data[pos + 1] == 0xFF && data[pos + 2] == 0xFF && data[pos + 3] == 0xFF
				&& data[pos + 4] == 0xFF && data[pos + 5] == 0x01)
			{
				position = pos + 6;
				return result;
			}
			throw new OverflowException("protobuf varint does not fit 32 bits");
		}

		private ulong ReadUInt64Variant()
		{
			int pos = position;
			ulong result = 0;
			// Nine 7-bit groups cover bits 0 to 62.
			for (int shift = 0; shift < 63; shift += 7)
			{
				if (pos >= data.Length)
					throw new EndOfStreamException("protobuf varint ends early");
				ulong b = data[pos++];
				result |= (b & 0x7Fu) << shift;
				if ((b & 0x80) == 0)
				{
					position = pos;
					return result;
				}
			}
			// The last bit of a ulong: a tenth byte, of which only bit zero
			// may be set.
			if (pos >= data.Length)
				throw new EndOfStreamException("protobuf varint ends early");
			ulong last = data[pos];
			result |= last << 63;
			// A tenth byte may only supply bit 63; any higher bit throws.
			if ((last & 0xFFFEu) != 0)
				throw new OverflowException("protobuf varint does not fit 64 bits");
			position = pos + 1;
			return result;
		}

		private Exception WireTypeError() =>
			new InvalidDataException("Invalid wire-type " + wireType + " for field " + fieldNumber);

		public WireType WireType => wireType;

		public int FieldNumber => fieldNumber;

		/// <summary>Bytes read so far.</summary>
		public int Position => position;
	}
}
