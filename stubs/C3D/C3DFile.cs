// Stand-in for the C3D .NET library (C3D): writes C3D files (Intel, float point data), only the members the project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace C3D
{
    public partial class C3DPoint3DData
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        // Negative marks the point as missing in the frame.
        public float Residual { get; set; }
    }

    public partial class C3DFrame
    {
        public C3DFrame(C3DPoint3DData[] points)
        {
            Points = points ?? throw new ArgumentNullException(nameof(points));
        }

        internal C3DPoint3DData[] Points { get; }
    }

    public partial class C3DHeader
    {
        public float FrameRate { get; set; }
        public ushort PointCount { get; set; }
        public ushort LastFrameIndex { get; set; }

        internal ushort FirstFrameIndex { get; set; } = 1;
        internal ushort MaxInterpolationGap { get; set; } = 10;
        // Negative: the point data are floats; its magnitude scales the residuals.
        internal float ScaleFactor { get; set; } = -1f;
    }

    public partial class C3DParameterDictionary
    {
        internal sealed class Parameter
        {
            internal string Group;
            internal string Name;
            internal sbyte Type;
            internal byte[] Dimensions;
            internal byte[] Data;
        }

        internal readonly List<Parameter> Items = new List<Parameter>();

        // A character parameter: one space-padded row per value, as wide as the longest value.
        public void SetParameter(string groupName, string parameterName, string[] values)
        {
            values = values ?? new string[0];
            int width = Math.Max(1, values.Select(v => (v ?? string.Empty).Length).DefaultIfEmpty(0).Max());
            if (width > 255 || values.Length > 255)
            {
                throw new ArgumentException("A character parameter holds at most 255 values of at most 255 characters.");
            }
            var data = new byte[width * values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                var text = Encoding.ASCII.GetBytes((values[i] ?? string.Empty).PadRight(width));
                Array.Copy(text, 0, data, i * width, width);
            }
            Set(groupName, parameterName, -1, new[] { (byte)width, (byte)values.Length }, data);
        }

        internal void SetInt16(string group, string name, short value) => Set(group, name, 2, new byte[0], BitConverter.GetBytes(value));

        internal void SetFloat(string group, string name, float value) => Set(group, name, 4, new byte[0], BitConverter.GetBytes(value));

        void Set(string group, string name, sbyte type, byte[] dimensions, byte[] data)
        {
            group = CheckName(group);
            name = CheckName(name);
            Items.RemoveAll(p => p.Group == group && p.Name == name);
            Items.Add(new Parameter { Group = group, Name = name, Type = type, Dimensions = dimensions, Data = data });
        }

        static string CheckName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length > 127 || name.Any(c => c > 127))
            {
                throw new ArgumentException("Group and parameter names are 1 to 127 ASCII characters: " + name);
            }
            return name.ToUpperInvariant();
        }
    }

    public partial class C3DFile
    {
        const int BlockSize = 512;
        const byte ProcessorIntel = 84;

        C3DFile()
        {
        }

        public List<C3DFrame> AllFrames { get; } = new List<C3DFrame>();
        public C3DParameterDictionary Parameters { get; } = new C3DParameterDictionary();
        public C3DHeader Header { get; } = new C3DHeader();

        public static C3DFile Create() => new C3DFile();

        /// <summary>
        /// Writes the header block, the parameter blocks and the frames. POINT:USED, SCALE, RATE,
        /// FRAMES, DATA_START and ANALOG:USED are written from the header and frames. Each frame
        /// writes Header.PointCount points; missing points are written as invalid.
        /// </summary>
        public void SaveTo(string path)
        {
            int frameCount = AllFrames.Count;
            int headerFrames = Header.LastFrameIndex >= Header.FirstFrameIndex ? Header.LastFrameIndex - Header.FirstFrameIndex + 1 : 0;
            if (headerFrames != frameCount)
            {
                throw new InvalidOperationException(
                    $"The header names frames {Header.FirstFrameIndex} to {Header.LastFrameIndex}, but the file holds {frameCount} frames.");
            }

            Parameters.SetInt16("POINT", "USED", unchecked((short)Header.PointCount));
            Parameters.SetFloat("POINT", "SCALE", Header.ScaleFactor);
            Parameters.SetFloat("POINT", "RATE", Header.FrameRate);
            Parameters.SetInt16("POINT", "FRAMES", unchecked((short)frameCount));
            Parameters.SetInt16("ANALOG", "USED", 0);
            Parameters.SetInt16("POINT", "DATA_START", 0);
            byte[] parameterSection = WriteParameters();
            int dataStart = 2 + parameterSection.Length / BlockSize;
            Parameters.SetInt16("POINT", "DATA_START", (short)dataStart);
            parameterSection = WriteParameters();
            if (2 + parameterSection.Length / BlockSize != dataStart)
            {
                throw new InvalidOperationException("The parameter section changed size.");
            }

            using (var stream = File.Create(path))
            using (var w = new BinaryWriter(stream))
            {
                var header = new byte[BlockSize];
                using (var h = new BinaryWriter(new MemoryStream(header)))
                {
                    h.Write((byte)2);
                    h.Write((byte)0x50);
                    h.Write(Header.PointCount);
                    h.Write((ushort)0);
                    h.Write(Header.FirstFrameIndex);
                    h.Write(Header.LastFrameIndex);
                    h.Write(Header.MaxInterpolationGap);
                    h.Write(Header.ScaleFactor);
                    h.Write((ushort)dataStart);
                    h.Write((ushort)0);
                    h.Write(Header.FrameRate);
                }
                w.Write(header);
                w.Write(parameterSection);

                float residualScale = Math.Abs(Header.ScaleFactor) > 0 ? Math.Abs(Header.ScaleFactor) : 1f;
                long dataBytes = 0;
                foreach (var frame in AllFrames)
                {
                    for (int p = 0; p < Header.PointCount; p++)
                    {
                        var point = p < frame.Points.Length ? frame.Points[p] : null;
                        bool valid = point != null && point.Residual >= 0;
                        w.Write(valid ? point.X : 0f);
                        w.Write(valid ? point.Y : 0f);
                        w.Write(valid ? point.Z : 0f);
                        // Residual word: camera mask in the high byte (none recorded), residual / |scale| in the low byte.
                        w.Write(valid ? (float)Math.Min(255, Math.Round(point.Residual / residualScale)) : -1f);
                        dataBytes += 16;
                    }
                }
                int pad = (int)((BlockSize - dataBytes % BlockSize) % BlockSize);
                w.Write(new byte[pad]);
            }
        }

        // Groups first (POINT gets id 1, ANALOG 2, the others in order of first use), then parameters.
        byte[] WriteParameters()
        {
            var groups = new List<string> { "POINT", "ANALOG" };
            foreach (var p in Parameters.Items)
            {
                if (!groups.Contains(p.Group))
                {
                    groups.Add(p.Group);
                }
            }
            if (groups.Count > 127)
            {
                throw new InvalidOperationException("A C3D file holds at most 127 groups.");
            }

            var records = new List<byte[]>();
            for (int g = 0; g < groups.Count; g++)
            {
                records.Add(Record(groups[g], (sbyte)-(g + 1), new byte[0]));
            }
            foreach (var p in Parameters.Items)
            {
                var body = new List<byte> { (byte)p.Type, (byte)p.Dimensions.Length };
                body.AddRange(p.Dimensions);
                body.AddRange(p.Data);
                records.Add(Record(p.Name, (sbyte)(groups.IndexOf(p.Group) + 1), body.ToArray()));
            }

            var section = new List<byte> { 1, 0x50, 0, ProcessorIntel };
            for (int i = 0; i < records.Count; i++)
            {
                var r = records[i];
                int nameLength = r[0];
                // The word after the name is the distance from itself to the next record; 0 ends the list.
                int offset = i == records.Count - 1 ? 0 : r.Length - 2 - nameLength;
                if (offset > short.MaxValue)
                {
                    throw new InvalidOperationException("A parameter is too large for a C3D file.");
                }
                r[2 + nameLength] = (byte)(offset & 0xFF);
                r[3 + nameLength] = (byte)(offset >> 8);
                section.AddRange(r);
            }
            int blocks = (section.Count + BlockSize - 1) / BlockSize;
            if (blocks > 255)
            {
                throw new InvalidOperationException("The parameters need more than 255 blocks.");
            }
            section[2] = (byte)blocks;
            section.AddRange(new byte[blocks * BlockSize - section.Count]);
            return section.ToArray();
        }

        // Name length, id, name, offset word (filled later), body, empty description.
        static byte[] Record(string name, sbyte id, byte[] body)
        {
            var nameBytes = Encoding.ASCII.GetBytes(name);
            var r = new List<byte> { (byte)nameBytes.Length, unchecked((byte)id) };
            r.AddRange(nameBytes);
            r.Add(0);
            r.Add(0);
            r.AddRange(body);
            r.Add(0);
            return r.ToArray();
        }
    }
}
