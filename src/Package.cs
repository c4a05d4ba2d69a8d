/*
 * Builds, stores and transports a package as a type, a flag and an ordered list of segments.
 * Writers open a segment, add values and close it, or let a lone Write wrap its value in a segment
 * of its own. Readers take segments back in the same order through ReadSegment, which keeps its
 * own cursor. Save and Load define the byte layout; Send and Receive put a four-byte length before
 * those bytes on a connection, and Receive turns an Error-flagged reply into a BPMException. Only
 * one segment is open at a time, and items and collections are written only when none is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace BPM.Client
{
    /// <summary>
    /// A typed package: its PackageType, its PackageFlag and then segments, in order. Requests,
    /// replies, files and streams all use it. Items write their own segments; a collection writes
    /// a segment with its count and then each item.
    /// </summary>
    public class Package
    {
        /// <summary>
        /// Fixed by the constructor; a loaded package takes it from the stream's first int.
        /// </summary>
        private readonly PackageType _type;
        private PackageFlag _flag = PackageFlag.None;
        /// <summary>
        /// Closed segments in write order; Save and ReadSegment both walk this list.
        /// </summary>
        private readonly List<Segment> _segments = new List<Segment>();
        /// <summary>
        /// The segment being filled, or null when none is open; Put, Write(item), Write(collection)
        /// and Save all check it.
        /// </summary>
        private Segment _current = null;
        /// <summary>
        /// Index of the next segment ReadSegment returns; writing does not move it.
        /// </summary>
        private int _readIndex = 0;

        /// <summary>
        /// Writes each argument in turn: an item or a collection as such, anything else as a
        /// segment of its own holding that one value.
        /// </summary>
        public Package(PackageType type, params object[] args)
        {
            _type = type;
            // A null params array becomes one null argument, so new Package(t, null) still writes
            // one segment holding a Null value.
            if (args == null)
                args = new object[] { null };
            foreach (object arg in args)
            {
                // Items and collections write their own segments; every other argument gets
                // exactly one segment.
                if (arg is IPackableItem)
                    Write((IPackableItem)arg);
                else if (arg is IPackableCollection)
                    Write((IPackableCollection)arg);
                else
                {
                    BeginSegment();
                    WriteValue(arg);
                    EndSegment();
                }
            }
        }

        public Package(string fileName)
        {
            // The file is closed once loading ends, since Load reads all segments into memory.
            using (FileStream stream = File.OpenRead(fileName))
                _type = Load(stream);
        }

        public Package(Stream stream)
        {
            _type = Load(stream);
        }

        public PackageType Type
        {
            get { return _type; }
        }

        public PackageFlag Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }

        #region segments

        public void BeginSegment()
        {
            BeginSegment(0);
        }

        public void BeginSegment(ushort version)
        {
            // Segments don't nest; a second BeginSegment before EndSegment throws.
            if (_current != null)
                throw new InvalidOperationException("A segment is already open.");
            _current = new Segment(version);
        }

        public void EndSegment()
        {
            if (_current == null)
                throw new InvalidOperationException("No segment is open.");
            // Only closed segments are stored, so an unfinished segment never reaches Save or
            // ReadSegment.
            _segments.Add(_current);
            _current = null;
        }

        /// <summary>
        /// The next segment; past the last one an empty segment, whose reads change nothing.
        /// </summary>
        public Segment ReadSegment()
        {
            // Reading past the end is not an error: the fresh segment has no values, so its ref
            // reads leave their targets unchanged.
            if (_readIndex >= _segments.Count)
                return new Segment(0);
            return _segments[_readIndex++];
        }

        #endregion

        #region values

        /// <summary>
        /// Adds to the open segment, or, with none open, wraps the value in a segment of its own;
        /// for example, Write(5) alone yields a one-value segment.
        /// </summary>
        private void Put(Segment.Tag tag, object value)
        {
            if (_current != null)
            {
                _current.Add(tag, value);
                return;
            }
            BeginSegment();
            _current.Add(tag, value);
            EndSegment();
        }

        public void Write(string value) { Put(Segment.Tag.String, value); }
        public void Write(int value) { Put(Segment.Tag.Int, value); }
        public void Write(long value) { Put(Segment.Tag.Long, value); }
        public void Write(bool value) { Put(Segment.Tag.Bool, value); }
        public void Write(Guid value) { Put(Segment.Tag.Guid, value); }
        public void Write(DateTime value) { Put(Segment.Tag.DateTime, value); }
        public void Write(Version value) { Put(Segment.Tag.Version, value); }
        public void Write(Color value) { Put(Segment.Tag.Color, value); }
        public void Write(Font value) { Put(Segment.Tag.Font, value); }
        /// <summary>
        /// Arrays are cloned so later changes by the caller don't alter the packed value.
        /// </summary>
        public void Write(byte[] value) { Put(Segment.Tag.Bytes, value == null ? null : (byte[])value.Clone()); }
        public void Write(int[] value) { Put(Segment.Tag.IntArray, value == null ? null : (int[])value.Clone()); }
        public void Write(long[] value) { Put(Segment.Tag.LongArray, value == null ? null : (long[])value.Clone()); }
        public void Write(bool[] value) { Put(Segment.Tag.BoolArray, value == null ? null : (bool[])value.Clone()); }
        public void Write(AspxBlock value) { Put(Segment.Tag.AspxBlock, value); }
        public void Write(CodeBlock value) { Put(Segment.Tag.CodeBlock, value); }

        /// <summary>
        /// A string-list value in the open segment, or a segment of its own holding that value when
        /// none is open, so that both Segment.Read(ref coll) and Package.Read(coll) find it.
        /// </summary>
        public void Write(BPMObjectNameCollection value)
        {
            // The collection is stored as a string array under the StringList tag; null stays
            // null.
            Put(Segment.Tag.StringList, value == null ? null : value.ToArray());
        }

        /// <summary>
        /// An int-wide enum value.
        /// </summary>
        public void WriteIEnum(Enum value)
        {
            // Convert.ToInt32 throws OverflowException for a value outside int's range.
            Put(Segment.Tag.Int, Convert.ToInt32(value));
        }

        /// <summary>
        /// A long-wide enum value.
        /// </summary>
        public void WriteLEnum(Enum value)
        {
            Put(Segment.Tag.Long, Convert.ToInt64(value));
        }

        /// <summary>
        /// Picks the typed Write for a constructor argument by its runtime type; a type not listed
        /// throws ArgumentException.
        /// </summary>
        private void WriteValue(object arg)
        {
            if (arg == null) Put(Segment.Tag.Null, null);
            else if (arg is string) Write((string)arg);
            else if (arg is int) Write((int)arg);
            else if (arg is long) Write((long)arg);
            else if (arg is bool) Write((bool)arg);
            else if (arg is Guid) Write((Guid)arg);
            else if (arg is DateTime) Write((DateTime)arg);
            else if (arg is Version) Write((Version)arg);
            else if (arg is Color) Write((Color)arg);
            else if (arg is Font) Write((Font)arg);
            else if (arg is byte[]) Write((byte[])arg);
            else if (arg is int[]) Write((int[])arg);
            else if (arg is long[]) Write((long[])arg);
            else if (arg is bool[]) Write((bool[])arg);
            else if (arg is AspxBlock) Write((AspxBlock)arg);
            else if (arg is CodeBlock) Write((CodeBlock)arg);
            else if (arg is Enum)
            {
                // Long-backed enums keep their full width; any other underlying type goes as an
                // int.
                if (Enum.GetUnderlyingType(arg.GetType()) == typeof(long)) WriteLEnum((Enum)arg);
                else WriteIEnum((Enum)arg);
            }
            else if (arg is Stream)
            {
                // A stream is copied from its current position to its end and packed as bytes.
                MemoryStream ms = new MemoryStream();
                ((Stream)arg).CopyTo(ms);
                Write(ms.ToArray());
            }
            else
                throw new ArgumentException(arg.GetType().Name + " can't be written to a package.");
        }

        #endregion

        #region items

        public void Write(IPackableItem item)
        {
            // Items begin their own segments, so an open one would make their BeginSegment throw;
            // this check reports it before the item starts writing.
            if (_current != null)
                throw new InvalidOperationException("An item can't be written inside an open segment.");
            item.Write(this);
        }

        public void Write(IPackableCollection collection)
        {
            if (_current != null)
                throw new InvalidOperationException("A collection can't be written inside an open segment.");
            // Items are gathered first so the count can be written before any item.
            List<IPackableItem> items = new List<IPackableItem>();
            foreach (object item in (IEnumerable)collection)
                items.Add((IPackableItem)item);
            BeginSegment();
            Write(items.Count);
            EndSegment();
            foreach (IPackableItem item in items)
                item.Write(this);
        }

        public void Read(IPackableItem item)
        {
            item.Read(this);
        }

        public void Read(IPackableCollection collection)
        {
            ((IList)collection).Clear();
            int count = 0;
            // If the count segment is missing, count stays 0 and the collection is left empty.
            ReadSegment().Read(ref count);
            for (int i = 0; i < count; i++)
            {
                // Each new item comes from the collection, so the collection chooses which class
                // to create.
                IPackableItem item = collection.GetNewItem();
                item.Read(this);
                collection.InterAdd(item);
            }
        }

        #endregion

        #region files, streams and connections

        public void Save(string fileName, bool overwrite)
        {
            // Without overwrite, an existing file throws; with it, FileMode.Create truncates the
            // file.
            if (!overwrite && File.Exists(fileName))
                throw new IOException("The file " + fileName + " already exists.");
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                Save(stream);
        }

        public void Save(Stream stream)
        {
            // An open segment isn't in the list yet and would be lost, so Save refuses.
            if (_current != null)
                throw new InvalidOperationException("A segment is still open.");
            // Strings are written length-prefixed in UTF-8; Load must use the same encoding.
            BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8);
            // Header: type, flag and segment count as three ints, then each segment's bytes.
            writer.Write((int)_type);
            writer.Write((int)_flag);
            writer.Write(_segments.Count);
            foreach (Segment seg in _segments)
                seg.WriteTo(writer);
            writer.Flush();
        }

        private PackageType Load(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8);
            // Reads back Save's header in the same order; the flag is set here too.
            PackageType type = (PackageType)reader.ReadInt32();
            _flag = (PackageFlag)reader.ReadInt32();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                _segments.Add(Segment.ReadFrom(reader));
            return type;
        }

        /// <summary>
        /// Sends the package as its byte count and its bytes.
        /// </summary>
        public void Send(BPMConnection cn)
        {
            MemoryStream ms = new MemoryStream();
            // Four zero bytes reserve room for the length, which is patched in after saving.
            ms.Write(new byte[4], 0, 4);
            Save(ms);
            byte[] bytes = ms.ToArray();
            // The prefix counts only the package bytes, so a 20-byte package is sent as 24 bytes
            // starting with 20. BitConverter uses the machine's byte order, and Receive decodes it
            // the same way.
            BitConverter.GetBytes(bytes.Length - 4).CopyTo(bytes, 0);
            cn.Stream.Write(bytes, 0, bytes.Length);
            cn.Stream.Flush();
        }

        /// <summary>
        /// Reads the next package from the connection. An error reply throws with the server's
        /// message.
        /// </summary>
        public static Package Receive(BPMConnection cn)
        {
            Stream stream = cn.Stream;
            // Reads the length prefix written by Send, then exactly that many bytes.
            int length = BitConverter.ToInt32(ReadExactly(stream, 4), 0);
            Package pkg = new Package(new MemoryStream(ReadExactly(stream, length)));
            if (pkg.Flag == PackageFlag.Error)
            {
                string message = null;
                // An error reply carries its message as the first value of its first segment.
                pkg.ReadSegment().Read(ref message);
                throw new BPMException(message);
            }
            return pkg;
        }

        /// <summary>
        /// Stream.Read can return fewer bytes than asked for, so this loops until count bytes are
        /// in; a return of 0 means the stream ended early.
        /// </summary>
        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new EndOfStreamException("The connection closed before a whole package arrived.");
                read += n;
            }
            return buffer;
        }

        #endregion
    }
}
