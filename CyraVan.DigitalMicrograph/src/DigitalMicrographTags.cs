/*
 * Turns a flat DigitalMicrograph tag dictionary, with dotted keys such as
 * "root.ImageList.1.ImageData.PixelDepth", into DigitalMicrographRawData records, and reads the
 * bytes those records point to. Each record says where an image's pixels and colour table lie and
 * when the image was acquired. ExtractRawData chooses between two paths. One is a companion .raw
 * file of streamed frames, which gives one record per recorded frame at back-to-back offsets. The
 * other is the images described in the file itself, which gives one record per ImageSourceList
 * reference, timed from master-file data, an epoch tag, or Hour_/Minute_/Second_ folders plus a
 * _Frame_ file-name suffix. Typed TagTo* helpers require tags to be present, and log and throw
 * when one is missing or rejected; GetImage and GetCLUT later read the byte ranges from the file
 * path given at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyraVan.DigitalMicrograph.Models;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Exceptions;
using Nexus.Core.Signals;
using Serilog;
using static System.IO.Path;

namespace CyraVan.DigitalMicrograph;

/// <summary>
/// Holds one file's parsed tags and its path. Parsing and byte reads both depend on them, so
/// Dispose should be called only once no more extraction or reads are needed.
/// </summary>
public class DigitalMicrographTags : IDisposable
{
    private readonly ILogger _log;
    private readonly string _filePath;
    /// <summary>
    /// Not readonly because Dispose sets it to null. After that, Tags returns null and every method
    /// that reads the dictionary throws NullReferenceException.
    /// </summary>
    private Dictionary<string, object> _tags;
    public Dictionary<string, object> Tags => _tags;

    /// <summary>
    /// Keeps the caller's dictionary reference as given, so later changes made by the caller
    /// through that reference show up in every lookup here.
    /// </summary>
    public DigitalMicrographTags(string filePath, Dictionary<string, object> tags, ILogger log)
    {
        _filePath = filePath;
        _tags = tags;
        _log = log;
    }

    public void Dispose()
    {
        _tags = null;
    }

    /// <summary>
    /// Picks the data source. When the file shows a cropping operation and a sibling .raw file
    /// exists, frames are described from the raw file's in-situ tags. Otherwise each image
    /// referenced in the file's own ImageSourceList becomes a record. Both paths throw instead of
    /// returning a partial list when a required tag is missing.
    /// </summary>
    internal List<DigitalMicrographRawData> ExtractRawData(
        Dictionary<int, MasterFileData> masterFileData, int imageIndex)
    {
        if (CheckIfIsCropedWithRawFile())
        {
            // ChangeExtension with null strips the extension, so "C:\data\run.dm4" becomes
            // "C:\data\run" and the raw path becomes "C:\data\run.raw".
            var rawFilePath = ChangeExtension(_filePath, null) + ".raw";
            return
                ParseDataFromRawFile(masterFileData, imageIndex, rawFilePath);
        }

        return ParseDataFromFileOrFolder(masterFileData, imageIndex);
    }

    /// <summary>
    /// True only when both checks pass: some key starts with the processing-operation prefix of
    /// image 1, and the file with the same base name and a .raw extension is on disk. If either
    /// check fails, the caller falls back to parsing the file itself.
    /// </summary>
    private bool CheckIfIsCropedWithRawFile()
    {
        //If the image is cropped has a operation key
        var containsProperty = _tags.Any(x => x.Key.StartsWith("root.ImageList.1.ImageTags.Processing.0.Operation"));
        if (containsProperty && File.Exists(ChangeExtension(_filePath, null) + ".raw"))
        {
            //if it's cropped and the file raw, it's Nexus processed the image file correctly
            return true;
        }

        return false;
    }

    /// <summary>
    /// Builds one record per recorded frame of the streamed image. All records share the same
    /// timestamp base, dimensions, calibration and colour-table location, and they differ only in
    /// name, time offset and byte offset.
    /// </summary>
    private List<DigitalMicrographRawData> ParseDataFromRawFile(
        Dictionary<int, MasterFileData> masterFileData, int imageIndex, string rawFilePath)
    {
        var rawDataList = new List<DigitalMicrographRawData>();
        // First() throws InvalidOperationException when no ImageSourceList ImageRef key exists. If
        // there are several, the first one enumerated from the dictionary is used.
        short refImage = _tags.Where(x => x.Key.StartsWith("root.ImageSourceList.") && x.Key.EndsWith(".ImageRef"))
            .Select(x => Convert.ToInt16(x.Value)).First();


        //Ony know raw Data for streaming images (Ref1)
        if (refImage != 1)
        {
            // Logged before throwing so the rejected reference number is recorded even if the
            // caller swallows the exception.
            _log.Error($"Unknown detected raw format. (ref:{refImage})");
            throw new Exception($"Unknown detected raw format. (ref:{refImage})");
        }

        string rawDateTime = string.Empty;
        TimeSpan? timeToAdd = null;

        if (_tags.ContainsKey($"root.ImageList.{refImage}.ImageTags.In-situ.Recorded.Experiment Start Time"))
        {
            rawDateTime =
                _tags[$"root.ImageList.{refImage}.ImageTags.In-situ.Recorded.Experiment Start Time"].ToString();
        }

        // Catches both a missing start-time tag and one whose value converts to an empty string.
        if (string.IsNullOrEmpty(rawDateTime))
        {
            throw new Exception("Image Acquisition Time not found");
        }
        
        var frameDuration = TagToDouble($"root.ImageList.{refImage}.ImageTags.In-situ.Recorded.Duration (s)",
            "Duration (s)");
        
        var dataType = TagToByte($"root.ImageList.{refImage}.ImageTags.In-situ.Raw File Format Info.Data Type",
            "DataType");

        var pixelDepth = TagToByte($"root.ImageList.{refImage}.ImageData.PixelDepth",
            "Depth");

        // The x => x == 0 condition rejects a zero dimension, which would otherwise make every
        // frame size zero and put every frame at the same offset.
        var xDimension = TagToULong($"root.ImageList.{refImage}.ImageTags.In-situ.Raw File Format Info.Dimensions.0",
            "X-dimension", x => x == 0);

        var yDimension = TagToULong($"root.ImageList.{refImage}.ImageTags.In-situ.Raw File Format Info.Dimensions.1",
            "Y-dimension", x => x == 0);

        double? maxThresholdPercent = null;
        double? minThresholdPercent = null;


        // The trim percentages are optional. They stay null when the tag is absent, and the same
        // nullable values are copied into every frame record.
        if (_tags.ContainsKey(("root.DocumentObjectList.0.ImageDisplayInfo.EstimatedMaxTrimPercentage")))
        {
            maxThresholdPercent = TagToDouble(
                $"root.DocumentObjectList.0.ImageDisplayInfo.EstimatedMaxTrimPercentage",
                "EstimatedMaxTrimPercentage");
        }

        if (_tags.ContainsKey(("root.DocumentObjectList.0.ImageDisplayInfo.EstimatedMinTrimPercentage")))
        {
            minThresholdPercent = TagToDouble(
                $"root.DocumentObjectList.0.ImageDisplayInfo.EstimatedMinTrimPercentage",
                "EstimatedMinTrimPercentage");
        }

        //Color Look Up Table (CLUT)
        ulong clutOffset = TagToULong("root.DocumentObjectList.0.ImageDisplayInfo.CLUT.Offset",
            "CLUT.Offset", x => x == 0);

        ulong clutSize = TagToULong("root.DocumentObjectList.0.ImageDisplayInfo.CLUT.Size",
            "CLUT.Size", x => x == 0);

        (double pixelSizeX, double pixelSizeY, string unitX, string unitY) = GetRawFilePixelSizeInfo(refImage);

        // Frame count is read from image 1. That matches refImage, since any other reference was
        // rejected above. A missing tag throws, and a count of zero or less produces no records.
        int nFrames = TagToInt($"root.ImageList.{1}.ImageTags.In-situ.Recorded.# Frames", "# Frames count");
        
        // Seconds per frame. For example, a 10 s recording of 100 frames gives 0.1 s each.
        double frameTime = frameDuration / nFrames;
        timeToAdd = TimeSpan.FromSeconds(0);
        int octetsPerPixel = pixelDepth;
        
        // Bytes per frame, with PixelDepth taken as bytes per pixel. For example, 512 × 512 × 4
        // gives 1,048,576.
        ulong imageSizeBuffer = (ulong)xDimension * (ulong)yDimension * (ulong)octetsPerPixel;
        ulong imageOffset = 0;

        for (int i = 0; i < nFrames; i++) //each frame cycle
        {
            string ceros = "0";

            // Picks a zero-padding format one digit wider than the frame count. For example, 250
            // frames uses "000", so frame 7 is named "FrameInfo 007". Counts of 1–9 use "0", which
            // adds no padding.
            switch (nFrames)
            {
                case >= 10 and <= 99:
                    ceros = "00";
                    break;
                case >= 100 and <= 999:
                    ceros = "000";
                    break;
                case >= 1000 and <= 9999:
                    ceros = "0000";
                    break;
                case >= 10000 and <= 99999:
                    ceros = "00000";
                    break;
                case >= 100000 and <= 999999:
                    ceros = "000000";
                    break;
                case >= 1000000 and <= 9999999:
                    ceros = "0000000";
                    break;
                default:
                    break;
            }

            // Uses the image's Name tag when present, and the file name without extension
            // otherwise. The value is the same for every frame of the loop.
            string parameterName =
                _tags.ContainsKey($"root.ImageList.{refImage}.Name")
                    ? _tags[$"root.ImageList.{refImage}.Name"]?.ToString()
                    : GetFileNameWithoutExtension(_filePath);
            string signalName = $"FrameInfo " + i.ToString(ceros);

            // The frame time is added before the record is built, so frame i gets (i+1) ×
            // frameTime. With 0.1 s frames, frame 0 is at 0.1 s and frame 9 at 1.0 s.
            timeToAdd = timeToAdd.Value.Add(TimeSpan.FromMilliseconds(frameTime * 1000));

            rawDataList.Add(new DigitalMicrographRawData()
            {
                RawDateTime = rawDateTime,
                TimeToAdd = timeToAdd,
                FrameDuration = frameTime,
                StructureType = DigitalDataStructureType.Raw,
                ParameterName = parameterName,
                SignalId = Guid.NewGuid(),
                ImageId = Guid.NewGuid(),
                SignalName = signalName,
                DataType = dataType,
                Depth = (byte)pixelDepth,
                XDimension = xDimension,
                YDimension = yDimension,
                PixelSizeX = pixelSizeX,
                PixelSizeY = pixelSizeY,
                PixelUnitX = unitX,
                PixelUnitY = unitY,
                ImageOffSet = imageOffset,
                ImageSize = imageSizeBuffer,
                CLUTSize = clutSize,
                CLUTOffSet = clutOffset,
                DataFilePath = rawFilePath,
                EstimatedMaxTrimPercentage = maxThresholdPercent,
                EstimatedMinTrimPercentage = minThresholdPercent
            });
            // Frames are laid out back to back in the raw file. Frame i starts at i ×
            // imageSizeBuffer, so with 1,048,576-byte frames, frame 3 starts at 3,145,728.
            imageOffset = imageOffset + imageSizeBuffer;
        }

        return rawDataList;
    }

    /// <summary>
    /// Builds one record per ImageSourceList reference. The time base is picked per image:
    /// master-file data when any is supplied, otherwise an epoch tag, otherwise DataBar date and
    /// time combined with folder and file-name hints. A dataset with none of these throws
    /// SignalException.
    /// </summary>
    private List<DigitalMicrographRawData> ParseDataFromFileOrFolder(
        Dictionary<int, MasterFileData> masterFileData, int imageIndex)
    {
        var rawDataList = new List<DigitalMicrographRawData>();
        // here the image data
        // get the refs of images that there are in this tiff 
        IEnumerable<short> imgRefs =
            _tags.Where(x => x.Key.StartsWith("root.ImageSourceList.") && x.Key.EndsWith(".ImageRef"))
                .Select(x => Convert.ToInt16(x.Value));

        double? maxThresholdPercent = null;
        double? minThresholdPercent = null;


        if (_tags.ContainsKey(("root.DocumentObjectList.0.ImageDisplayInfo.EstimatedMaxTrimPercentage")))
        {
            maxThresholdPercent = TagToDouble(
                $"root.DocumentObjectList.0.ImageDisplayInfo.EstimatedMaxTrimPercentage",
                "EstimatedMaxTrimPercentage");
        }

        if (_tags.ContainsKey(("root.DocumentObjectList.0.ImageDisplayInfo.EstimatedMinTrimPercentage")))
        {
            minThresholdPercent = TagToDouble(
                $"root.DocumentObjectList.0.ImageDisplayInfo.EstimatedMinTrimPercentage",
                "EstimatedMinTrimPercentage");
        }

        foreach (short item in imgRefs)
        {
            string rawDateTime = string.Empty;
            TimeSpan? timeToAdd = null;
            DigitalDataStructureType structureType = DigitalDataStructureType.NotDefined;
            double frameDuration = 0;

            // With master-file data, only its first entry is used. The time offset is frame
            // duration times imageIndex, so 0.05 s × 20 gives 1 s.
            if (masterFileData.Any())
            {
                structureType = DigitalDataStructureType.InSitu;
                var first = masterFileData.First();
                MasterFileData value = first.Value;
                frameDuration = value.FramesDuration;
                rawDateTime = value.ExperimentStartDate + " " + value.ExperimentStartTime;
                timeToAdd = TimeSpan.FromSeconds(frameDuration * imageIndex);
            }
            else
            {
                structureType = DigitalDataStructureType.Folder;

                if (_tags.ContainsKey(
                        $"root.ImageList.{item}.ImageTags.Acquisition.FrameInfo.Sequence.Acquisition Start Time (epoch)"))
                {
                    // The epoch tag is converted through SignalsTimeUtils and formatted as
                    // "yyyy-MM-dd HH:mm:ss.ffffff", with no extra offset.
                    rawDateTime = SignalsTimeUtils.MsUnixTimeToDateTime(Convert.ToInt64(_tags[
                            $"root.ImageList.{item}.ImageTags.Acquisition.FrameInfo.Sequence.Acquisition Start Time (epoch)"]))
                        .ToString("yyyy-MM-dd HH:mm:ss.ffffff");
                    timeToAdd = TimeSpan.FromSeconds(0);
                }
                else if (_tags.ContainsKey($"root.ImageList.{item}.ImageTags.DataBar.Acquisition Date") &&
                         _tags.ContainsKey($"root.ImageList.{item}.ImageTags.DataBar.Acquisition Time"))
                {
                    // The offset is built from the Hour_/Minute_/Second_ parent folders plus frame
                    // number × exposure time. For example,
                    // "…\Hour_01\Minute_02\Second_03\scan_Frame_4.dm4" with 0.5 s exposure gives
                    // 3600 + 120 + 3 + 2 = 3725 s.
                    timeToAdd = TimeSpan.FromSeconds(0);
                    (byte hour, byte minute, byte second) = GetTimeFromPath(_filePath);

                    if (hour > 0)
                    {
                        timeToAdd = timeToAdd.Value.Add(TimeSpan.FromMilliseconds(hour * 1000 * 60 * 60));
                    }

                    if (minute > 0)
                    {
                        timeToAdd = timeToAdd.Value.Add(TimeSpan.FromMilliseconds(minute * 1000 * 60));
                    }

                    if (second > 0)
                    {
                        timeToAdd = timeToAdd.Value.Add(TimeSpan.FromMilliseconds(second * 1000));
                    }

                    // Without an exposure-time tag, the frame number is ignored and frameDuration
                    // stays 0.
                    if (_tags.ContainsKey($"root.ImageList.{item}.ImageTags.DataBar.Exposure Time (s)"))
                    {
                        int nFrame = GetFrame(_filePath);
                        float expositionTime =
                            Convert.ToSingle(_tags[$"root.ImageList.{item}.ImageTags.DataBar.Exposure Time (s)"]);

                        timeToAdd = timeToAdd.Value.Add(TimeSpan.FromMilliseconds(expositionTime * 1000 * nFrame));
                        frameDuration = expositionTime;
                    }

                    // Date and time tags are joined with a single space, as in the master-file
                    // path, so consumers get one combined string.
                    rawDateTime = _tags[$"root.ImageList.{item}.ImageTags.DataBar.Acquisition Date"] + " " +
                                  _tags[$"root.ImageList.{item}.ImageTags.DataBar.Acquisition Time"];
                }
                else
                {
                    throw new SignalException(
                        "This dataset contains frames without a timestamp and are therefore not loaded.");
                }
            }

            if (string.IsNullOrEmpty(rawDateTime))
            {
                throw new Exception("Image Acquisition Time not found");
            }

            ulong xDimension = TagToULong($"root.ImageList.{item}.ImageData.Dimensions.0",
                "X-dimension", x => x == 0);

            ulong yDimension = TagToULong($"root.ImageList.{item}.ImageData.Dimensions.1",
                "Y-dimension", x => x == 0);

            // Offset and size come from the file's own tags and are measured within that file.
            // This matches DataFilePath being the file itself, and a zero offset or size is
            // rejected.
            ulong imageOffset = TagToULong($"root.ImageList.{item}.ImageData.Data.Offset",
                "Offset", x => x == 0);

            ulong imageSize = TagToULong($"root.ImageList.{item}.ImageData.Data.Size",
                "Size", x => x == 0);

            //Color Look Up Table (CLUT)
            ulong clutOffset = TagToULong("root.DocumentObjectList.0.ImageDisplayInfo.CLUT.Offset",
                "CLUT.Offset", x => x == 0);

            ulong clutSize = TagToULong("root.DocumentObjectList.0.ImageDisplayInfo.CLUT.Size",
                "CLUT.Size", x => x == 0);

            byte pixelDepth = TagToByte($"root.ImageList.{item}.ImageData.PixelDepth",
                "Depth");

            byte dataType = TagToByte($"root.ImageList.{item}.ImageData.DataType",
                "DataType");

            (double pixelSizeX, double pixelSizeY, string unitX, string unitY) = GetPixelSizeInfo(item);

            rawDataList.Add(new DigitalMicrographRawData()
            {
                RawDateTime = rawDateTime,
                TimeToAdd = timeToAdd,
                FrameDuration = frameDuration,
                StructureType = structureType,
                ParameterName = _tags.ContainsKey($"root.ImageList.{item}.Name")
                    ? _tags[$"root.ImageList.{item}.Name"]?.ToString()
                    : GetFileNameWithoutExtension(_filePath),
                SignalId = Guid.NewGuid(),
                ImageId = Guid.NewGuid(),
                SignalName = _tags.ContainsKey($"root.ImageList.{item}.Name")
                    ? _tags[$"root.ImageList.{item}.Name"]?.ToString()
                    : GetFileNameWithoutExtension(_filePath),
                Depth = pixelDepth,
                XDimension = xDimension,
                YDimension = yDimension,
                DataType = dataType,
                PixelSizeX = pixelSizeX,
                PixelSizeY = pixelSizeY,
                PixelUnitX = unitX,
                PixelUnitY = unitY,
                ImageOffSet = imageOffset,
                ImageSize = imageSize,
                CLUTSize = clutSize,
                CLUTOffSet = clutOffset,
                DataFilePath = _filePath,
                EstimatedMaxTrimPercentage = maxThresholdPercent,
                EstimatedMinTrimPercentage = minThresholdPercent
            });
        }

        return rawDataList;
    }

    /// <summary>
    /// Looks up a required tag and converts it with Convert.ToInt32. It logs and throws when the
    /// key is missing or when the optional condition returns true. A value that cannot be converted
    /// makes Convert throw.
    /// </summary>
    private int TagToInt(string key, string tagSemantics, Func<int, bool> condition = null)
    {
        if (!_tags.ContainsKey(key))
        {
            _log.Error("Image doesn't have " + tagSemantics + " tag");
            throw new Exception("Image doesn't have " + tagSemantics + " tag");
        }

        var value = Convert.ToInt32(_tags[key]);

        if (condition is not null && condition(value))
        {
            _log.Error("Wrong value " + tagSemantics);
            throw new Exception("Wrong value " + tagSemantics);
        }

        return value;
    }
    
    
    /// <summary>
    /// Same contract as TagToInt, but converts to byte, so values above 255 make Convert throw
    /// OverflowException.
    /// </summary>
    private byte TagToByte(string key, string tagSemantics, Func<byte, bool> condition = null)
    {
        if (!_tags.ContainsKey(key))
        {
            _log.Error("Image doesn't have " + tagSemantics + " tag");
            throw new Exception("Image doesn't have " + tagSemantics + " tag");
        }

        var value = Convert.ToByte(_tags[key]);

        if (condition is not null && condition(value))
        {
            _log.Error("Wrong value " + tagSemantics);
            throw new Exception("Wrong value " + tagSemantics);
        }

        return value;
    }

    /// <summary>
    /// Same contract as TagToInt, converting to ulong. Callers pass x =&gt; x == 0 to reject zero
    /// sizes, offsets and dimensions.
    /// </summary>
    private ulong TagToULong(string key, string tagSemantics, Func<ulong, bool> condition = null)
    {
        if (!_tags.ContainsKey(key))
        {
            _log.Error("Image doesn't have " + tagSemantics + " tag");
            throw new Exception("Image doesn't have " + tagSemantics + " tag");
        }

        var value = Convert.ToUInt64(_tags[key]);

        if (condition is not null && condition(value))
        {
            _log.Error("Wrong value " + tagSemantics);
            throw new Exception("Wrong value " + tagSemantics);
        }

        return value;
    }


    /// <summary>
    /// Same contract as TagToInt, converting to double. No caller in this class passes a condition.
    /// </summary>
    private double TagToDouble(string key, string tagSemantics, Func<double, bool> condition = null)
    {
        if (!_tags.ContainsKey(key))
        {
            _log.Error("Image doesn't have " + tagSemantics + " tag");
            throw new Exception("Image doesn't have " + tagSemantics + " tag");
        }

        var value = Convert.ToDouble(_tags[key]);

        if (condition is not null && condition(value))
        {
            _log.Error("Wrong value " + tagSemantics);
            throw new Exception("Wrong value " + tagSemantics);
        }

        return value;
    }

    /// <summary>
    /// Reads imageSize bytes starting at imageOffset from the file given at construction, opened
    /// read-only and shared for reading.
    /// </summary>
    internal byte[] GetImage(ulong imageOffset, ulong imageSize)
    {
        using (FileStream fileStream = new FileStream(_filePath, FileMode.Open, FileAccess.Read,
                   FileShare.Read))
        {
            ulong fileLength = (ulong)fileStream.Length;
            // The offset is checked first, so fileLength - imageOffset cannot wrap around as an
            // unsigned value. For example, offset 100 and size 5000 in a 6000-byte file pass,
            // while size 5901 fails.
            if (imageOffset > fileLength || imageSize > fileLength - imageOffset)
            {
                _log.Error("Wrong value image offset or size");
                throw new Exception("Wrong value image offset or size");
            }

            fileStream.Seek((long)imageOffset, SeekOrigin.Begin);
            long remaining = (long)imageSize;
            byte[] imageBuffer = new byte[remaining];

            // Read in smaller chunks
            const int chunkSize = 4096; // 4KB
            byte[] chunk = new byte[chunkSize];

            long totalBytesRead = 0;
            int size = 0;

            // Reads in 4 KB pieces. A 5000-byte image is read as 4096 then 904 bytes. If a read
            // returns 0, the loop stops and the rest of the buffer stays zero.
            while (totalBytesRead < remaining)
            {
                int bytesToRead = (int)Math.Min(chunkSize, remaining - totalBytesRead);
                int bytesRead = fileStream.Read(chunk, 0, bytesToRead);

                if (bytesRead == 0)
                    break; // End of file reached

                // Combine the chunks
                Buffer.BlockCopy(chunk, 0, imageBuffer, size, bytesRead);
                totalBytesRead += bytesRead;
                size += bytesRead;
            }

            return imageBuffer;
        }
    }

    /// <summary>
    /// Reads the colour table from the file given at construction. A negative size, or a range past
    /// the end of the file, is rejected before the seek.
    /// </summary>
    internal byte[] GetCLUT(ulong clutOffset, int clutSize)
    {
        using (FileStream fileStream = new FileStream(_filePath, FileMode.Open, FileAccess.Read,
                   FileShare.Read))
        {
            ulong fileLength = (ulong)fileStream.Length;
            if (clutSize < 0 || clutOffset > fileLength || (ulong)clutSize > fileLength - clutOffset)
            {
                _log.Error("Wrong value CLUT offset or size");
                throw new Exception("Wrong value CLUT offset or size");
            }

            fileStream.Seek((long)clutOffset, SeekOrigin.Begin);
            long remaining = clutSize;
            byte[] clutBuffer = new byte[remaining];
            byte[] chunk = new byte[clutSize];
            // A single Read call is made. Bytes it does not return stay zero in the result.
            int bytesRead = fileStream.Read(chunk, 0, clutSize);
            Buffer.BlockCopy(chunk, 0, clutBuffer, 0, bytesRead);
            return clutBuffer;
        }
    }

    /// <summary>
    /// Parses the three parent folders of a backslash-separated path.
    /// "…\Hour_02\Minute_15\Second_09\file" gives (2, 15, 9). A folder missing its prefix, or a
    /// path with too few segments, leaves that part at 0.
    /// </summary>
    private (byte hour, byte minute, byte second) GetTimeFromPath(string filePath)
    {
        byte second = 0;
        byte minute = 0;
        byte hour = 0;
        string[] streamPath = filePath.Split('\\');
        if (streamPath.Length >= 2 && streamPath[^2].StartsWith("Second_"))
        {
            // Leading zeros are trimmed, so "Second_00" becomes an empty string and maps to 0. A
            // value over 255 or a non-digit suffix makes Convert.ToByte throw.
            string ss = streamPath[^2].Replace("Second_", "").TrimStart('0');
            if (string.IsNullOrEmpty(ss))
            {
                second = 0;
            }
            else
            {
                second = Convert.ToByte(ss);
            }
        }

        if (streamPath.Length >= 3 && streamPath[^3].StartsWith("Minute_"))
        {
            string mm = streamPath[^3].Replace("Minute_", "").TrimStart('0');
            if (string.IsNullOrEmpty(mm))
            {
                minute = 0;
            }
            else
            {
                minute = Convert.ToByte(mm);
            }
        }

        if (streamPath.Length >= 4 && streamPath[^4].StartsWith("Hour_"))
        {
            string hh = streamPath[^4].Replace("Hour_", "").TrimStart('0');
            if (string.IsNullOrEmpty(hh))
            {
                hour = 0;
            }
            else
            {
                hour = Convert.ToByte(hh);
            }
        }

        return (hour, minute, second);
    }

    /// <summary>
    /// Returns the number after "_Frame_" in the file name, so "scan_Frame_12.dm4" gives 12. Names
    /// without the marker give 0. A non-numeric suffix makes Convert.ToInt32 throw.
    /// </summary>
    private int GetFrame(string filePath)
    {
        string fileName = GetFileNameWithoutExtension(filePath);
        if (!fileName.Contains("_Frame_"))
        {
            return 0;
        }

        return Convert.ToInt32(fileName.Split("_Frame_")[1]);
    }

    /// <summary>
    /// Reads the X/Y pixel scale and units for one image from its calibration dimensions 0 and 1.
    /// Any value whose tag is absent stays at 0 or an empty string.
    /// </summary>
    private (double pixelSizeX, double pixelSizeY, string unitX, string unitY)
        GetPixelSizeInfo(short item)
    {
        double pixelSizeX = 0;
        double pixelSizeY = 0;
        string unitX = string.Empty;
        string unitY = string.Empty;

        if (_tags.Keys.Any(x => x.Contains($"root.ImageList.{item}.ImageData.Calibrations.Dimension.0.Scale")))
        {
            var key = $"root.ImageList.{item}.ImageData.Calibrations.Dimension.0.Scale";
            pixelSizeX = _tags[key].ToString().ToDouble();
        }

        if (_tags.Keys.Any(x => x.Contains($"root.ImageList.{item}.ImageData.Calibrations.Dimension.1.Scale")))
        {
            var key = $"root.ImageList.{item}.ImageData.Calibrations.Dimension.1.Scale";
            pixelSizeY = _tags[key].ToString().ToDouble();
        }

        if (_tags.Keys.Any(x => x.Contains($"root.ImageList.{item}.ImageData.Calibrations.Dimension.0.Units")))
        {
            string key = $"root.ImageList.{item}.ImageData.Calibrations.Dimension.0.Units";
            unitX = _tags[key].ToString();
        }

        if (_tags.Keys.Any(x => x.Contains($"root.ImageList.{item}.ImageData.Calibrations.Dimension.1.Units")))
        {
            string key = $"root.ImageList.{item}.ImageData.Calibrations.Dimension.1.Units";
            unitY = _tags[key].ToString();
        }

        return (pixelSizeX, pixelSizeY, unitX, unitY);
    }

    /// <summary>
    /// Same as GetPixelSizeInfo, but reads the in-situ raw-format calibration keys named
    /// dim-0/dim-1 and Unit instead of Dimension.0/1 and Units.
    /// </summary>
    private (double pixelSizeX, double pixelSizeY, string unitX, string unitY)
        GetRawFilePixelSizeInfo(short item)
    {
        double pixelSizeX = 0;
        double pixelSizeY = 0;
        string unitX = string.Empty;
        string unitY = string.Empty;

        if (_tags.Keys.Any(x => x.Contains($"root.ImageList.{item}.ImageTags.In-situ.Raw File Format Info.Calibrations.dim-0.Scale")))
        {
            var key = $"root.ImageList.{item}.ImageTags.In-situ.Raw File Format Info.Calibrations.dim-0.Scale";
            pixelSizeX = _tags[key].ToString().ToDouble();
        }

        if (_tags.Keys.Any(x => x.Contains($"root.ImageList.{item}.ImageTags.In-situ.Raw File Format Info.Calibrations.dim-1.Scale")))
        {
            var key = $"root.ImageList.{item}.ImageTags.In-situ.Raw File Format Info.Calibrations.dim-1.Scale";
            pixelSizeY = _tags[key].ToString().ToDouble();
        }

        if (_tags.Keys.Any(x => x.Contains($"root.ImageList.{item}.ImageTags.In-situ.Raw File Format Info.Calibrations.dim-0.Unit")))
        {
            string key = $"root.ImageList.{item}.ImageTags.In-situ.Raw File Format Info.Calibrations.dim-0.Unit";
            unitX = _tags[key].ToString();
        }

        if (_tags.Keys.Any(x => x.Contains($"root.ImageList.{item}.ImageTags.In-situ.Raw File Format Info.Calibrations.dim-1.Unit")))
        {
            string key = $"root.ImageList.{item}.ImageTags.In-situ.Raw File Format Info.Calibrations.dim-1.Unit";
            unitY = _tags[key].ToString();
        }

        return (pixelSizeX, pixelSizeY, unitX, unitY);
    }
}
