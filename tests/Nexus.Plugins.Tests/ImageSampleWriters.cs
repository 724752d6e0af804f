using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Nexus.Core.Config;
using PureHDF;

// The image plug-ins keep their pixels in the process-wide signal cache (SignalsConfig.CachePath),
// which other tests here point elsewhere, so the tests of this assembly run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nexus.Plugins.Tests;

/// <summary>
/// Small writers of the three image formats, laid out the way the plug-ins' readers walk them.
/// </summary>
internal static class ImageSamples
{
    /// <summary>A fresh folder for the sample files, and a fresh signal cache.</summary>
    public static string NewImageDir()
    {
        var dir = CsvAndResultPluginHost.NewDir();
        SignalsConfig.Instance.CachePath = Directory.CreateDirectory(Path.Combine(dir, "cache")).FullName;
        return dir;
    }

    /// <summary>4 x 3 pixels, 0..1100 in steps of 100, as little-endian uint16.</summary>
    public static readonly ushort[] Pixels = Enumerable.Range(0, 12).Select(x => (ushort)(x * 100)).ToArray();

    public static byte[] PixelBytes() => Pixels.SelectMany(BitConverter.GetBytes).ToArray();

    #region DigitalMicrograph tag tree (.dm3 / .dm4)

    /// <summary>A tag group or a data tag; an empty name is numbered by its place in the group.</summary>
    public record DmTag(string Name, DmTag[] Children = null, Action<DmWriter> Data = null);

    public static DmTag Group(string name, params DmTag[] children) => new(name, children);
    public static DmTag Int(string name, int value) => new(name, Data: w => w.Info(3).Raw(BitConverter.GetBytes(value)));
    public static DmTag Float(string name, float value) => new(name, Data: w => w.Info(6).Raw(BitConverter.GetBytes(value)));
    public static DmTag Double(string name, double value) => new(name, Data: w => w.Info(7).Raw(BitConverter.GetBytes(value)));
    public static DmTag Text(string name, string value) => new(name, Data: w => w.Info(20, 4, value.Length).Raw(Encoding.Unicode.GetBytes(value)));
    public static DmTag Array(string name, int elementType, int length, byte[] bytes) => new(name, Data: w => w.Info(20, elementType, length).Raw(bytes));

    /// <summary>
    /// Writes the header (version, length, byte order 1 = little-endian data) and the root group.
    /// Counts, lengths and type codes are big-endian, 4 bytes in DM3 and 8 in DM4; DM4 puts 8 more
    /// bytes before each nested group and each data tag.
    /// </summary>
    public static void WriteDm(string file, int version, params DmTag[] root)
    {
        var w = new DmWriter(version);
        w.BigInt(version);
        if (version == 3) w.BigInt(0); else w.BigLong(0);
        w.BigInt(1);
        w.GroupBody(root);
        File.WriteAllBytes(file, w.Bytes.ToArray());
    }

    public class DmWriter
    {
        private readonly int _version;
        public readonly List<byte> Bytes = new();

        public DmWriter(int version) => _version = version;

        public DmWriter Raw(byte[] bytes) { Bytes.AddRange(bytes); return this; }
        public void BigInt(int value) => Raw(BitConverter.GetBytes(value).Reverse().ToArray());
        public void BigLong(long value) => Raw(BitConverter.GetBytes(value).Reverse().ToArray());
        private void Count(long value) { if (_version == 3) BigInt((int)value); else BigLong(value); }

        /// <summary>The "%%%%" delimiter and the type description: its length, then its codes.</summary>
        public DmWriter Info(params long[] codes)
        {
            if (_version == 4) Raw(new byte[8]);
            BigInt(623191333);
            Count(codes.Length);
            foreach (var code in codes) Count(code);
            return this;
        }

        public void GroupBody(DmTag[] tags)
        {
            Raw(new byte[] { 0, 0 });
            Count(tags.Length);
            foreach (var tag in tags)
            {
                Raw(new[] { (byte)(tag.Children != null ? 20 : 21) });
                Raw(new[] { (byte)(tag.Name.Length >> 8), (byte)tag.Name.Length });
                Raw(Encoding.UTF8.GetBytes(tag.Name));
                if (tag.Children != null)
                {
                    if (_version == 4) Raw(new byte[8]);
                    GroupBody(tag.Children);
                }
                else
                {
                    tag.Data(this);
                }
            }
        }
    }

    /// <summary>
    /// One uint16 image (DM type 10, 4 x 3) with its name, calibration, time (the DataBar date and
    /// time, or the acquisition start in Unix milliseconds) and display trim estimates, as image 1
    /// of the file (image 0 is the thumbnail slot).
    /// </summary>
    public static void WriteDmImage(string file, int version, bool epochTime = false) => WriteDm(file, version,
        Group("ImageSourceList", Group("", Int("ImageRef", 1))),
        Group("ImageList",
            Group(""),
            Group("",
                Text("Name", "HAADF"),
                Group("ImageData",
                    Array("Data", 4, Pixels.Length, PixelBytes()),
                    Int("DataType", 10),
                    Int("PixelDepth", 2),
                    Group("Dimensions", Int("", 4), Int("", 3)),
                    Group("Calibrations", Group("Dimension",
                        Group("", Float("Scale", 0.5f), Text("Units", "nm")),
                        Group("", Float("Scale", 0.25f), Text("Units", "nm"))))),
                epochTime
                    ? Group("ImageTags", Group("Acquisition", Group("FrameInfo", Group("Sequence",
                        Double("Acquisition Start Time (epoch)", 1797156000250.0)))))
                    : Group("ImageTags", Group("DataBar",
                        Text("Acquisition Date", "2026-12-13"),
                        Text("Acquisition Time", "10:00:00"),
                        Float("Exposure Time (s)", 0.25f))))),
        Group("DocumentObjectList", Group("", Group("ImageDisplayInfo",
            Array("CLUT", 10, 768, new byte[768]),
            Float("EstimatedMaxTrimPercentage", 0.1f),
            Float("EstimatedMinTrimPercentage", 0.1f)))));

    #endregion

    #region TIA series (.ser) and its description (.emi)

    /// <summary>
    /// A new-version (0x220) series of 2D uint16 images (type 2) with time-only tags: header,
    /// one dimension record, the data and tag offset arrays, then each image and each tag.
    /// </summary>
    public static void WriteSer(string file, int frames)
    {
        using var w = new BinaryWriter(File.Create(file));
        w.Write((short)0x4949); w.Write((short)0x197); w.Write((short)0x220);
        w.Write(0x4122); w.Write(0x4152);
        w.Write(frames); w.Write(frames);
        var offsetArrayOffsetAt = w.BaseStream.Position;
        w.Write(0L);
        w.Write(1);

        // Dimension: size, calibration offset/delta/element, description, units.
        w.Write(frames); w.Write(0.0); w.Write(1.0); w.Write(0);
        w.Write(4); w.Write(Encoding.ASCII.GetBytes("Time"));
        w.Write(1); w.Write(Encoding.ASCII.GetBytes("s"));

        var offsetArrays = w.BaseStream.Position;
        w.BaseStream.Position = offsetArrayOffsetAt;
        w.Write(offsetArrays);
        w.BaseStream.Position = offsetArrays;
        w.Write(new byte[16 * frames]);

        var dataOffsets = new long[frames];
        var tagOffsets = new long[frames];
        for (var i = 0; i < frames; i++)
        {
            dataOffsets[i] = w.BaseStream.Position;
            w.Write(0.0); w.Write(2e-9); w.Write(0);
            w.Write(0.0); w.Write(3e-9); w.Write(0);
            w.Write((short)2); w.Write(4); w.Write(3);
            w.Write(PixelBytes());
        }
        for (var i = 0; i < frames; i++)
        {
            tagOffsets[i] = w.BaseStream.Position;
            w.Write((short)0x4152); w.Write((short)0); w.Write(1797156000 + i);
        }

        w.BaseStream.Position = offsetArrays;
        foreach (var offset in dataOffsets.Concat(tagOffsets)) w.Write(offset);
    }

    /// <summary>Binary padding around the ObjectInfo XML block the reader looks for.</summary>
    public static void WriteEmi(string file, string mode, string acquireDate, double frameTime)
    {
        var xml = "<ObjectInfo><ExperimentalDescription><Data><Label>Mode</Label><Value>" + mode +
                  "</Value></Data></ExperimentalDescription><AcquireDate>" + acquireDate +
                  "</AcquireDate><ExperimentalConditions><FrameTime>" +
                  frameTime.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                  "</FrameTime></ExperimentalConditions></ObjectInfo>";
        File.WriteAllBytes(file, new byte[30].Concat(Encoding.UTF8.GetBytes(xml)).Concat(new byte[30]).ToArray());
    }

    #endregion

    #region Velox (.emd, HDF5)

    public const string VeloxImage = "4a1b2c3d4e5f60718293a4b5c6d7e8f9";

    /// <summary>
    /// One image group under /Data/Image holding a [rows, columns, frames] uint16 stack and one
    /// zero-padded JSON metadata row per frame, and (unless left out) its display under
    /// /Presentation/Displays. The pixels are stored as <typeparamref name="T"/>.
    /// </summary>
    public static void WriteEmd<T>(string file, int frames, bool withDisplay = true)
    {
        var stack = new T[3 * 4 * frames];
        for (var p = 0; p < 12; p++)
            for (var f = 0; f < frames; f++)
                stack[p * frames + f] = (T)Convert.ChangeType(Pixels[p], typeof(T));

        const int rowLength = 512;
        var meta = new byte[frames * rowLength];
        for (var f = 0; f < frames; f++)
        {
            var json = Encoding.UTF8.GetBytes(
                "{\"Acquisition\":{\"AcquisitionStartDatetime\":{\"DateTime\":\"1797156000\"}}," +
                "\"Scan\":{\"FrameTime\":\"0.5\"}," +
                "\"BinaryResult\":{\"PixelSize\":{\"width\":\"1e-09\",\"height\":\"2e-09\"},\"PixelUnitX\":\"m\",\"PixelUnitY\":\"m\"}}");
            json.CopyTo(meta, f * rowLength);
        }

        var display = Encoding.UTF8.GetBytes(
            "{\"dataPath\":\"/Data/Image/" + VeloxImage + "\",\"display\":{\"label\":\"HAADF\",\"displayLevelsRange\":{\"begin\":\"200\",\"end\":\"900\"}}}");

        var h5 = new H5File
        {
            ["Data"] = new H5Group
            {
                ["Image"] = new H5Group
                {
                    [VeloxImage] = new H5Group
                    {
                        ["Data"] = new H5Dataset(stack, fileDims: new ulong[] { 3, 4, (ulong)frames }),
                        ["Metadata"] = new H5Dataset(meta, fileDims: new ulong[] { (ulong)frames, rowLength })
                    }
                }
            }
        };
        if (withDisplay)
            h5["Presentation"] = new H5Group { ["Displays"] = new H5Group { ["ImageDisplay"] = new H5Group { ["d1"] = display } } };
        h5.Write(file);
    }

    #endregion
}
