/*
 * Writes and reads a save made of named, versioned binary sections produced by registered
 * handlers. Save serializes every handler into memory. It then writes a header line, a 4-byte
 * index length, the index entries and the payloads in index order, through GZip when the path ends
 * in .gz. Load parses the whole index and all payloads first. Only then does it give each handler
 * its bytes in ascending priority, or a null stream and version 0 when the file has no section for
 * it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Timber_and_Stone;
using Timber_and_Stone.GUI;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone {
	using System;
	public class GameSave {
		static byte[] bytesHeader = System.Text.Encoding.UTF8.GetBytes("TaSS\n");
		/// <summary>
		/// Save does not clear this, so sections from an earlier Load that have no registered
		/// handler are written back unchanged.
		/// </summary>
		Dictionary<string, KeyValuePair<ushort, byte[]>> sectionData = new Dictionary<string, KeyValuePair<ushort, byte[]>>();
		public readonly string file;
		public static readonly Dictionary<string, API.ISaveSection> sections = new Dictionary<string, API.ISaveSection>();

		/// <summary>
		/// Reads up to a newline, which is consumed but not returned; returns null on end of stream
		/// or when more than 16 bytes come before it.
		/// </summary>
		private static byte[] ReadHeader (System.IO.Stream fs) {
			int pos = 0;
			byte[] result = new byte[16];
			while (true) {
				int value = fs.ReadByte();
				if (value == '\n')
					break;
				if (value == -1)
					return null;
				if (pos >= result.Length)
					return null;
				result[pos++] = (byte)value;
			}
			Array.Resize(ref result, pos);
			return result;
		}
		/// <summary>
		/// Loops because Stream.Read may return fewer bytes than asked; returns null if the stream
		/// ends early, and an empty array for a count of 0.
		/// </summary>
		private static byte[] ReadBytes (System.IO.Stream stream, uint count) {
			using (var buffer = new System.IO.MemoryStream()) {
				var chunk = new byte[Math.Min(count, 81920u)];
				uint remaining = count;
				while (remaining > 0) {
					int read = stream.Read(chunk, 0, (int)Math.Min(remaining, (uint)chunk.Length));
					if (read <= 0)
						return null;
					buffer.Write(chunk, 0, read);
					remaining -= (uint)read;
				}
				return buffer.ToArray();
			}
		}
		private GameSave (string file) {
			if (!System.IO.Directory.Exists("saves/"))
				System.IO.Directory.CreateDirectory("saves");
			
			this.file = file;
		}

		public static GameSave Create (string file) {
			return new GameSave(file);
		}
		public void Save () {
			// Every section is serialized before the file is opened, so a throw here leaves an
			// existing file untouched.
			foreach (var section in sections) {
				if (section.Key.Length > 255)
					throw new InvalidOperationException("Section name is too long");
				
				ushort version;
				var data = new System.IO.MemoryStream();
				section.Value.Save(data, out version);
				if (data.Length > uint.MaxValue)
					throw new InvalidOperationException("Section is larger then 4GB");

				sectionData[section.Key] = new KeyValuePair<ushort, byte[]>(version, data.ToArray());
			}
			using (var streamSections = new System.IO.MemoryStream())
			using (var streamWriter = new System.IO.MemoryStream()) {
				// Payloads and index entries are written in the same order, which Load needs
				// because it reads payloads back one after another in index order.
				foreach (var section in sectionData) {

					SaveHelper.WriteBytes(streamWriter, section.Value.Value);
					// Entry layout is a length byte, a 2-byte version, a 4-byte size, then the
					// name bytes, so a 5-character ASCII name takes 12 bytes.
					streamSections.WriteByte((byte)section.Key.Length);
					SaveHelper.WriteBytes(streamSections, SaveHelper.GetBytes(section.Value.Key));
					SaveHelper.WriteBytes(streamSections, SaveHelper.GetBytes((uint)section.Value.Value.Length));
					SaveHelper.WriteBytes(streamSections, System.Text.Encoding.UTF8.GetBytes(section.Key));
				}

				using (var streamMasterFile = System.IO.File.Create(file))
				using (var streamCompressed = file.EndsWith(".gz") ? new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(streamMasterFile) : (System.IO.Stream)streamMasterFile) {
					streamSections.Seek(0, System.IO.SeekOrigin.Begin);
					streamWriter.Seek(0, System.IO.SeekOrigin.Begin);

					streamCompressed.Write(bytesHeader, 0, bytesHeader.Length);
					var sizeBytes = SaveHelper.GetBytes((uint)streamSections.Length);
					streamCompressed.Write(sizeBytes, 0, sizeBytes.Length);
					SaveHelper.CopyStream(streamSections, streamCompressed);
					SaveHelper.CopyStream(streamWriter, streamCompressed);
				}
			}
		}
		public bool Load () {
			var orderedSections = sections.ToArray();
			Array.Sort(orderedSections, (obja, objb) => obja.Value.priority.CompareTo(objb.Value.priority));
			sectionData.Clear();

			using (var streamMasterFile = System.IO.File.OpenRead(file))
			using (var streamCompressed = file.EndsWith(".gz") ? new ICSharpCode.SharpZipLib.GZip.GZipInputStream(streamMasterFile) : (System.IO.Stream)streamMasterFile) {
				// Any failure below returns false before any handler's Load runs, though
				// sectionData may be left partly filled.
				var readhead = ReadHeader(streamCompressed);
				if (readhead == null)
					return false;
				if (readhead.Length != bytesHeader.Length - 1)
					return false;
				for (int i = 0; i < readhead.Length; i++) {
					if (readhead[i] != bytesHeader[i])
						return false;
				}
				readhead = ReadBytes(streamCompressed, 4);
				if (readhead == null)
					return false;
				// The index length is read big-endian, so its bytes are reversed on little-endian
				// machines.
				if (BitConverter.IsLittleEndian)
					Array.Reverse(readhead);
				uint headerSize = BitConverter.ToUInt32(readhead, 0);
				if (headerSize > int.MaxValue)
					return false;
				
				readhead = ReadBytes(streamCompressed, headerSize);
				if (readhead == null)
					return false;
				for (int pos = 0; pos < readhead.Length; ) {
					// Checking the fixed 7 bytes first and then nameLen keeps every read inside
					// the index buffer; a repeated name fails the whole load.
					if (readhead.Length - pos < 7)
						return false;
					int nameLen = readhead[pos];
					if (readhead.Length - pos - 7 < nameLen)
						return false;
					ushort version = SaveHelper.GetUInt16(readhead, pos + 1);
					uint size = SaveHelper.GetUInt32(readhead, pos + 3);
					if (size > int.MaxValue)
						return false;
					string name = System.Text.Encoding.UTF8.GetString(readhead, pos + 7, nameLen);
					if (sectionData.ContainsKey(name))
						return false;
					var sectionBytes = ReadBytes(streamCompressed, size);
					if (sectionBytes == null)
						return false;
					sectionData.Add(name, new KeyValuePair<ushort, byte[]>(version, sectionBytes));
					
					pos += 7 + nameLen;
				}

				// Array.Sort is not stable, so handlers with equal priority run in no fixed order.
				foreach (var section in orderedSections) {
					KeyValuePair<ushort, byte[]> sectionMetaData;
					if (sectionData.TryGetValue(section.Key, out sectionMetaData))
						section.Value.Load(new System.IO.MemoryStream(sectionMetaData.Value, false), sectionMetaData.Key);
					else
						section.Value.Load(null, 0);
				}
			}
			return true;
		}
	}
}
