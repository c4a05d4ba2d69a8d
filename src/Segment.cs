/*
 * Holds the values of one segment as parallel lists of type tags and values, with a read cursor.
 * Package adds values while writing and calls WriteTo and ReadFrom to turn segments into bytes and
 * back. Readers then call the typed Read methods in the order the values were written, and each
 * one takes the next value after checking its tag. A stored null matches every expected tag,
 * value-type reads reject it, and reading past the end returns without changing the target of a
 * ref read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace BPM.Client
{
    /// <summary>
    /// One segment of a package: a version and the values written into it, in order. Each value
    /// keeps its type tag, so reading it as another type fails, and reading past the last value
    /// leaves a ref target as it was.
    /// </summary>
    public class Segment
    {
        /// <summary>
        /// Stored as one byte before each value; each name's numeric value is its code in the
        /// bytes, so renumbering breaks reading saved data.
        /// </summary>
        internal enum Tag : byte
        {
            Null, String, Int, Long, Bool, Guid, DateTime, Version, Color, Font,
            Bytes, IntArray, LongArray, BoolArray, StringList, AspxBlock, CodeBlock
        }

        /// <summary>
        /// Saved with the segment; Package.BeginSegment(version) sets it, and readers can check it.
        /// </summary>
        private readonly ushort _version;
        /// <summary>
        /// Tags and values stay index-aligned, and _position indexes both.
        /// </summary>
        private readonly List<Tag> _tags = new List<Tag>();
        private readonly List<object> _values = new List<object>();
        /// <summary>
        /// Advances by one for each value read and never goes back.
        /// </summary>
        private int _position = 0;

        internal Segment(ushort version)
        {
            _version = version;
        }

        public ushort Version
        {
            get { return _version; }
        }

        /// <summary>
        /// True while values remain to be read.
        /// </summary>
        public bool HasData
        {
            get { return _position < _values.Count; }
        }

        internal void Add(Tag tag, object value)
        {
            // A null value is tagged Null whatever type was written, so reading it accepts any
            // expected tag.
            _tags.Add(value == null ? Tag.Null : tag);
            _values.Add(value);
        }

        /// <summary>
        /// Gives the next value when it has one of the expected tags (or is null); false past the end.
        /// </summary>
        private bool Next(out object value, params Tag[] expected)
        {
            value = null;
            if (!HasData)
                return false;
            Tag tag = _tags[_position];
            // A Null tag passes every check; any other tag must be one of expected. The message
            // names only the first expected tag.
            if (tag != Tag.Null && Array.IndexOf(expected, tag) < 0)
                throw new InvalidDataException(string.Format("Segment value {0} is {1}, not {2}.", _position, tag, expected[0]));
            value = _values[_position++];
            return true;
        }

        /// <summary>
        /// Used for value-type reads, which cannot hold null, so a Null value throws instead of
        /// being assigned.
        /// </summary>
        private bool NextNotNull(out object value, params Tag[] expected)
        {
            if (!Next(out value, expected))
                return false;
            if (value == null)
                throw new InvalidDataException(string.Format("Segment value {0} is null, not {1}.", _position - 1, expected[0]));
            return true;
        }

        public void Read(ref string value)
        {
            object o;
            // Strings accept a stored null and assign it.
            if (Next(out o, Tag.String)) value = (string)o;
        }

        public void Read(ref int value)
        {
            object o;
            if (NextNotNull(out o, Tag.Int)) value = (int)o;
        }

        public void Read(ref long value)
        {
            object o;
            // Accepts an int too and widens it, so a value written as int 5 reads as 5L.
            if (NextNotNull(out o, Tag.Long, Tag.Int)) value = Convert.ToInt64(o);
        }

        public void Read(ref bool value)
        {
            object o;
            if (NextNotNull(out o, Tag.Bool)) value = (bool)o;
        }

        public void Read(ref Guid value)
        {
            object o;
            if (NextNotNull(out o, Tag.Guid)) value = (Guid)o;
        }

        public void Read(ref DateTime value)
        {
            object o;
            if (NextNotNull(out o, Tag.DateTime)) value = (DateTime)o;
        }

        public void Read(out Version value)
        {
            // Because the parameter is out, the target is set to null first, so past the end it
            // becomes null rather than keeping its value.
            value = null;
            object o;
            if (Next(out o, Tag.Version)) value = (Version)o;
        }

        public void Read(ref Color value)
        {
            object o;
            if (NextNotNull(out o, Tag.Color)) value = (Color)o;
        }

        public void Read(ref Font value)
        {
            object o;
            // Reference-type reads like this one accept a stored null and assign it.
            if (Next(out o, Tag.Font)) value = (Font)o;
        }

        public void Read(ref byte[] value)
        {
            object o;
            if (Next(out o, Tag.Bytes)) value = (byte[])o;
        }

        public void Read(ref int[] value)
        {
            object o;
            if (Next(out o, Tag.IntArray)) value = (int[])o;
        }

        public void Read(ref long[] value)
        {
            object o;
            if (Next(out o, Tag.LongArray)) value = (long[])o;
        }

        public void Read(out bool[] value)
        {
            // As with Version, reading past the end gives null.
            value = null;
            object o;
            if (Next(out o, Tag.BoolArray)) value = (bool[])o;
        }

        public void Read(ref AspxBlock value)
        {
            object o;
            if (Next(out o, Tag.AspxBlock)) value = (AspxBlock)o;
        }

        public void Read(ref CodeBlock value)
        {
            object o;
            if (Next(out o, Tag.CodeBlock)) value = (CodeBlock)o;
        }

        /// <summary>
        /// A string list value; null when the list was written as null.
        /// </summary>
        public void Read(ref BPMObjectNameCollection value)
        {
            object o;
            if (!Next(out o, Tag.StringList))
                return;
            // A null list stays null rather than becoming an empty collection.
            if (o == null)
            {
                value = null;
                return;
            }
            // A new collection is built each time; the caller's earlier collection is replaced,
            // not filled.
            value = new BPMObjectNameCollection();
            value.AddRange((string[])o);
        }

        /// <summary>
        /// An enum, whatever width WriteIEnum (int) or WriteLEnum (long) gave it.
        /// </summary>
        public void Read<T>(ref T value) where T : struct
        {
            // Only enums are accepted; other structs throw before any value is consumed.
            if (!typeof(T).IsEnum)
                throw new InvalidDataException(typeof(T).Name + " is not a segment value type.");
            object o;
            // Takes either width, so the same read serves WriteIEnum and WriteLEnum; Enum.ToObject
            // converts the number to T.
            if (NextNotNull(out o, Tag.Int, Tag.Long))
                value = (T)Enum.ToObject(typeof(T), o);
        }

        /// <summary>
        /// An enum written with WriteIEnum.
        /// </summary>
        public void ReadIEnum<T>(ref T value) where T : struct
        {
            object o;
            // Only the Int tag is accepted, so a value written with WriteLEnum throws here.
            if (NextNotNull(out o, Tag.Int))
                value = (T)Enum.ToObject(typeof(T), o);
        }

        #region bytes

        /// <summary>
        /// Layout: version as a ushort, value count as an int, then each value's tag byte and
        /// payload.
        /// </summary>
        internal void WriteTo(BinaryWriter writer)
        {
            writer.Write(_version);
            writer.Write(_values.Count);
            for (int i = 0; i < _values.Count; i++)
            {
                writer.Write((byte)_tags[i]);
                WriteValue(writer, _tags[i], _values[i]);
            }
        }

        private static void WriteValue(BinaryWriter w, Tag tag, object v)
        {
            switch (tag)
            {
                // Null carries no payload; the tag alone records it.
                case Tag.Null: break;
                case Tag.String: w.Write((string)v); break;
                case Tag.Int: w.Write((int)v); break;
                case Tag.Long: w.Write((long)v); break;
                case Tag.Bool: w.Write((bool)v); break;
                case Tag.Guid: w.Write(((Guid)v).ToByteArray()); break;
                // ToBinary keeps the DateTime's Kind along with its ticks.
                case Tag.DateTime: w.Write(((DateTime)v).ToBinary()); break;
                // Versions go as their text and are parsed back with new Version.
                case Tag.Version: w.Write(v.ToString()); break;
                case Tag.Color:
                    Color c = (Color)v;
                    // A flag says whether a name or an ARGB int follows; named colors come back by
                    // name.
                    w.Write(c.IsNamedColor);
                    if (c.IsNamedColor) w.Write(c.Name); else w.Write(c.ToArgb());
                    break;
                case Tag.Font:
                    Font f = (Font)v;
                    // Name, size, style and unit, in the order ReadValue passes them to the Font
                    // constructor.
                    w.Write(f.Name);
                    w.Write(f.Size);
                    w.Write((int)f.Style);
                    w.Write((int)f.Unit);
                    break;
                // Arrays write their length first so ReadValue knows how many elements follow.
                case Tag.Bytes: w.Write(((byte[])v).Length); w.Write((byte[])v); break;
                case Tag.IntArray: w.Write(((int[])v).Length); foreach (int i in (int[])v) w.Write(i); break;
                case Tag.LongArray: w.Write(((long[])v).Length); foreach (long l in (long[])v) w.Write(l); break;
                case Tag.BoolArray: w.Write(((bool[])v).Length); foreach (bool b in (bool[])v) w.Write(b); break;
                case Tag.StringList:
                    string[] list = (string[])v;
                    w.Write(list.Length);
                    // Entries may be null, so WriteText puts a presence flag before each one.
                    foreach (string s in list) WriteText(w, s);
                    break;
                // Block text may be null and so goes through WriteText; the Modified flag follows.
                case Tag.AspxBlock: WriteText(w, ((AspxBlock)v).AspxText); w.Write(((AspxBlock)v).Modified); break;
                case Tag.CodeBlock: WriteText(w, ((CodeBlock)v).CodeText); w.Write(((CodeBlock)v).Modified); break;
            }
        }

        private static void WriteText(BinaryWriter w, string s)
        {
            // A bool before the text marks null, since BinaryWriter.Write(string) can't write
            // null.
            w.Write(s != null);
            if (s != null) w.Write(s);
        }

        private static string ReadText(BinaryReader r)
        {
            return r.ReadBoolean() ? r.ReadString() : null;
        }

        internal static Segment ReadFrom(BinaryReader r)
        {
            // Mirrors WriteTo: version, count, then tag and payload for each value.
            Segment seg = new Segment(r.ReadUInt16());
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Tag tag = (Tag)r.ReadByte();
                // Add re-tags a null payload as Null, matching how it was written.
                seg.Add(tag, ReadValue(r, tag));
            }
            return seg;
        }

        private static object ReadValue(BinaryReader r, Tag tag)
        {
            int n;
            switch (tag)
            {
                case Tag.Null: return null;
                case Tag.String: return r.ReadString();
                case Tag.Int: return r.ReadInt32();
                case Tag.Long: return r.ReadInt64();
                case Tag.Bool: return r.ReadBoolean();
                case Tag.Guid: return new Guid(r.ReadBytes(16));
                case Tag.DateTime: return DateTime.FromBinary(r.ReadInt64());
                case Tag.Version: return new Version(r.ReadString());
                case Tag.Color: return r.ReadBoolean() ? Color.FromName(r.ReadString()) : Color.FromArgb(r.ReadInt32());
                case Tag.Font: return new Font(r.ReadString(), r.ReadSingle(), (FontStyle)r.ReadInt32(), (GraphicsUnit)r.ReadInt32());
                case Tag.Bytes: return r.ReadBytes(r.ReadInt32());
                case Tag.IntArray:
                    int[] ints = new int[r.ReadInt32()];
                    for (n = 0; n < ints.Length; n++) ints[n] = r.ReadInt32();
                    return ints;
                case Tag.LongArray:
                    long[] longs = new long[r.ReadInt32()];
                    for (n = 0; n < longs.Length; n++) longs[n] = r.ReadInt64();
                    return longs;
                case Tag.BoolArray:
                    bool[] bools = new bool[r.ReadInt32()];
                    for (n = 0; n < bools.Length; n++) bools[n] = r.ReadBoolean();
                    return bools;
                case Tag.StringList:
                    string[] list = new string[r.ReadInt32()];
                    for (n = 0; n < list.Length; n++) list[n] = ReadText(r);
                    return list;
                case Tag.AspxBlock: return new AspxBlock(ReadText(r), r.ReadBoolean());
                case Tag.CodeBlock: return new CodeBlock(ReadText(r), r.ReadBoolean());
            }
            // A tag byte outside the enum, which WriteTo never writes, ends here.
            throw new InvalidDataException("Unknown segment value tag " + tag + ".");
        }

        #endregion
    }
}
