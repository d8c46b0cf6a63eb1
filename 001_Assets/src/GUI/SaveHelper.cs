/*
 * Binary save helpers: GetBytes overloads turn values into bytes for WriteBytes, and the matching
 * Get readers on a Stream turn them back. The stream carries no field tags, so readers must be
 * called in the same order and with the same types the writer used, as the designation and entity
 * Save and Load pairs do.
 */
using System;
using System.IO;
using System.Text;

namespace Timber_and_Stone {
	// Numbers are saved big-endian, strings as their UTF-8 length (ushort) and bytes.
	public static class SaveHelper {
		/// <summary>
		/// Reverses in place on little-endian machines, so bytes from BitConverter come out most
		/// significant first (int 1 becomes 00 00 00 01). The same flip undoes it when reading.
		/// </summary>
		private static byte[] BigEndian (byte[] bytes) {
			if (BitConverter.IsLittleEndian)
				Array.Reverse(bytes);
			return bytes;
		}
		private static byte[] ReadBytes (Stream stream, int count) {
			byte[] bytes = new byte[count];
			stream.Read(bytes, 0, count);
			return bytes;
		}

		public static void WriteBytes (this Stream stream, byte[] bytes) {
			stream.Write(bytes, 0, bytes.Length);
		}
		public static void CopyStream (this Stream from, Stream to) {
			from.CopyTo(to);
		}

		public static byte[] GetBytes (this short value) { return BigEndian(BitConverter.GetBytes(value)); }
		public static byte[] GetBytes (this ushort value) { return BigEndian(BitConverter.GetBytes(value)); }
		public static byte[] GetBytes (this int value) { return BigEndian(BitConverter.GetBytes(value)); }
		public static byte[] GetBytes (this uint value) { return BigEndian(BitConverter.GetBytes(value)); }
		public static byte[] GetBytes (this ulong value) { return BigEndian(BitConverter.GetBytes(value)); }
		public static byte[] GetBytes (this float value) { return BigEndian(BitConverter.GetBytes(value)); }
		/// <summary>
		/// The prefix is the UTF-8 byte count, not the character count; e.g. "ab" is written as 00
		/// 02 61 62.
		/// </summary>
		public static byte[] GetBytes (this string value) {
			byte[] text = Encoding.UTF8.GetBytes(value);
			byte[] bytes = new byte[2 + text.Length];
			((ushort)text.Length).GetBytes().CopyTo(bytes, 0);
			text.CopyTo(bytes, 2);
			return bytes;
		}

		public static short GetInt16 (this Stream stream) { return BitConverter.ToInt16(BigEndian(ReadBytes(stream, 2)), 0); }
		public static ushort GetUInt16 (this Stream stream) { return BitConverter.ToUInt16(BigEndian(ReadBytes(stream, 2)), 0); }
		public static int GetInt32 (this Stream stream) { return BitConverter.ToInt32(BigEndian(ReadBytes(stream, 4)), 0); }
		public static uint GetUInt32 (this Stream stream) { return BitConverter.ToUInt32(BigEndian(ReadBytes(stream, 4)), 0); }
		public static ulong GetUInt64 (this Stream stream) { return BitConverter.ToUInt64(BigEndian(ReadBytes(stream, 8)), 0); }
		public static float GetSingle (this Stream stream) { return BitConverter.ToSingle(BigEndian(ReadBytes(stream, 4)), 0); }
		public static string GetString (this Stream stream) {
			// Reads the ushort length prefix first, then that many bytes.
			return Encoding.UTF8.GetString(ReadBytes(stream, stream.GetUInt16()));
		}

		/// <summary>
		/// Wraps a slice of the array in a MemoryStream so the stream readers can decode from a
		/// byte offset.
		/// </summary>
		public static ushort GetUInt16 (byte[] bytes, int offset) { return GetUInt16(new MemoryStream(bytes, offset, 2)); }
		public static uint GetUInt32 (byte[] bytes, int offset) { return GetUInt32(new MemoryStream(bytes, offset, 4)); }
		public static float GetSingle (byte[] bytes, int offset) { return GetSingle(new MemoryStream(bytes, offset, 4)); }
	}
}
