/*
 * Reads a binary series file in two steps. ReadMetadata parses the header, the dimension records
 * and the data and tag offset arrays, and ReadDataByIndex then uses those offsets to seek to one
 * element's data and its tag. Each of these calls opens the file into the shared _fileStream and
 * _reader, passes the reader down to the private parsers, and closes it in finally. All multi-byte
 * values are read little-endian by BinaryReader, and every fixed id is checked so that a foreign
 * or damaged file fails early with a descriptive exception.
 */
using CyraVan.TiaParser.Enums;
using CyraVan.TiaParser.Models.Ser;
using CyraVan.TiaParser.Models.Ser.Data;
using CyraVan.TiaParser.Models.Ser.TagFormat;
using Serilog;
using Generic = CyraVan.TiaParser.Models.Ser;

namespace CyraVan.TiaParser;

internal class SerReader : IDisposable
{
    private readonly ILogger _log;
    /// <summary>
    /// These are open only during a ReadMetadata or ReadDataByIndex call: InitializeReader assigns
    /// both, and CleanupReader closes them in each call's finally. Because they are instance
    /// fields, one SerReader cannot serve two calls at the same time.
    /// </summary>
    private FileStream _fileStream;
    private BinaryReader _reader;

    public SerReader(ILogger log)
    {
        _log = log;
    }

    private void InitializeReader(string filePath)
    {
        // FileShare.Read lets other readers open the file meanwhile; the 81920-byte buffer and the
        // SequentialScan hint suit the long forward reads of ReadMetadata.
        _fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, FileOptions.SequentialScan);
        _reader = new BinaryReader(_fileStream);
    }

    private void CleanupReader()
    {
        // The null-conditional calls skip fields that were never assigned, for example when
        // opening the file failed on the first call.
        _reader?.Dispose();
        _fileStream?.Dispose();
    }

    /// <summary>
    /// The reads must run in file order: the header, then one dimension record per
    /// NumberDimensions, then the data offset array, which must begin exactly at the header's
    /// OffsetArrayOffset, then the tag offset array straight after it. A header with zero
    /// dimensions reads no records and goes directly to the offset arrays.
    /// </summary>
    internal SerMetadataModel ReadMetadata(string filePath)
    {
        try
        {
            InitializeReader(filePath);
            SerMetadataModel serModel = new SerMetadataModel();

            Header header = ReadHeader(_reader);
            // The model stores a copy while the original header is passed on to the offset
            // readers; both hold the same values.
            serModel.Header = header.Copy();

            for (int i = 0; i < serModel.Header.NumberDimensions; i++)
            {
                serModel.DimensionsFormat.Add(ReadDimensionsArrayFormat(_reader));
            }

            serModel.DataOffset = ReadDataOffsetArrayFormat(header, _reader);
            serModel.TagOffset = ReadTagOffsetArrayFormat(header, _reader);

            return serModel;
        }
        catch (Exception e)
        {            
            // The original exception is kept as the inner one; finally closes the file whether the
            // read succeeded or not.
            string message = $"Ser metadata reader - {e.Message}";
            _log.Error(message, e);
            throw new Exception(message, e);
        }
        finally
        {
            CleanupReader();
        }
    }

    /// <summary>
    /// Needs metadata read from the same file, because its header and offsets decide where to seek.
    /// An index outside 0 to ValidNumberElements - 1 returns an empty model instead of throwing;
    /// otherwise Data and Tags each get exactly one entry. Messages here go to Serilog's static Log
    /// rather than to the _log passed to the constructor.
    /// </summary>
    internal SerDataModel ReadDataByIndex(string filePath, SerMetadataModel serMetadata, int index)
    {
        try
        {
            InitializeReader(filePath);
            SerDataModel dataModel = new SerDataModel();

            if (index >= 0 && index < serMetadata.Header.ValidNumberElements)
            {
                // Each reader seeks to its own absolute offset, so the data read leaves no
                // position that the tag read depends on.
                dataModel.Data.Add(ReadDataset(index, serMetadata, _reader));
                dataModel.Tags.Add(ReadDataTagFormat(index, serMetadata, _reader));
                Log.Information($"Read from ser by index -  {index}");
            }

            return dataModel;
        }
        catch (Exception e)
        {            
            string message = $"Ser data reader - {e.Message}";
            Log.Error(message, e);
            throw new Exception(message, e);
        }
        finally
        {
            CleanupReader();
        }
    }

    #region Data set

    /// <summary>
    /// ValidNumberElements comes from the file and can exceed the offset array, which has
    /// TotalNumberElements entries, so the index is also checked against DataOffset.Length. With
    /// Total 10 and Valid 12, index 11 passes the first test but is rejected here instead of
    /// failing on the array access.
    /// </summary>
    private DataBase ReadDataset(int index, SerMetadataModel serMetadata, BinaryReader reader)
    {
        if (index < 0 || index >= serMetadata.Header.ValidNumberElements || index >= serMetadata.DataOffset.Length)
        {
            throw new Exception($"Read dataset - index has an unexpected value - \"{index}\"");
        }

        // Offsets are absolute, counted from the start of the file.
        reader.BaseStream.Seek(serMetadata.DataOffset[index], SeekOrigin.Begin);
        switch (serMetadata.Header.DataType)
        {
            // 1D
            case DataType.T_1D:
                return Read1DData(reader);

            // 2D
            case DataType.T_2D:
                return Read2DData(reader);

            // ReadHeader throws for any id it does not map, so it never sets Unknown.
            case DataType.Unknown:
            default:
                throw new Exception($"Read dataset - data type has an unexpected value - \"{serMetadata.Header.DataType}\"");
        }
    }

    /// <summary>
    /// Fields are read in this fixed order, and each known id is checked before the next field is
    /// read, so a bad file fails on its first wrong field. The header is 30 bytes in the Old layout
    /// (2+2+2+4+4+4+4+4+4) and 34 in the New one, which stores OffsetArrayOffset in 8 bytes instead
    /// of 4.
    /// </summary>
    private Header ReadHeader(BinaryReader reader)
    {
        Header header = new Header();

        header.ByteOrder = reader.ReadInt16();
        if (header.ByteOrder != 0x4949)
        {
            throw new Exception("Wrong byte order.");
        }

        header.SeriesId = reader.ReadInt16();
        if (header.SeriesId != 0x197)
        {
            throw new Exception("No ES Vision Series Data File.");
        }

        header.SeriesVersion = reader.ReadInt16();
        // Only 0x210 and 0x220 are accepted; the version decides the width of every offset read
        // later.
        switch (header.SeriesVersion)
        {
            case 0x210:
                header.Version = FileVersion.Old;
                break;
            case 0x220:
                header.Version = FileVersion.New;
                break;
            default:
                throw new Exception($"Series version has an unexpected value - \"{header.SeriesVersion}\"");
        }

        header.DataTypeId = reader.ReadInt32();
        switch (header.DataTypeId)
        {
            case 0x4120:
                header.DataType = DataType.T_1D;
                break;
            case 0x4122:
                header.DataType = DataType.T_2D;
                break;
            default:
                throw new Exception($"Data type id has an unexpected value - \"{header.DataTypeId}\"");
        }

        header.TagTypeId = reader.ReadInt32();
        // 0x4152 is 16722 in decimal, the same id ReadTimeOnlyTagFormat expects at the start of
        // each time-only tag, and 0x4142 is the id expected at the start of each position-and-time
        // tag.
        switch (header.TagTypeId)
        {
            case 0x4142:
                header.TagType = TagType.PositionAndTime;
                break;
            case 0x4152:
                header.TagType = TagType.TimeOnly;
                break;
            default:
                throw new Exception($"Tag type id has an unexpected value - \"{header.TagTypeId}\"");
        }

        // Neither count is range-checked here: EnsureAvailable catches a negative
        // TotalNumberElements when the offset arrays are read, and a ValidNumberElements of zero
        // or less makes ReadDataByIndex return empty models.
        header.TotalNumberElements = reader.ReadInt32();
        header.ValidNumberElements = reader.ReadInt32();

        switch (header.Version)
        {
            case FileVersion.Old:
                header.OffsetArrayOffset = reader.ReadInt32();
                break;
            case FileVersion.New:
                header.OffsetArrayOffset = reader.ReadInt64();
                break;
            case FileVersion.Unknown:
            default:
                throw new Exception($"File version has unexpected value - \"{header.Version}\"");
        }

        header.NumberDimensions = reader.ReadInt32();
        // Zero is allowed and means that no dimension records follow.
        if (header.NumberDimensions < 0)
        {
            throw new Exception("Unsupported number of dimensions. Number can't be negative.");
        }

        return header;
    }

    /// <summary>
    /// A record is 32 fixed bytes plus the description and units text, read in this order: size,
    /// offset, delta, element, description length, description, units length, units. Each length is
    /// checked against the bytes left before reading, so a negative or oversized length throws
    /// instead of producing short text. On .NET Core and later, Encoding.Default is UTF-8.
    /// </summary>
    private DimensionsFormat ReadDimensionsArrayFormat(BinaryReader reader)
    {
        DimensionsFormat dimension = new DimensionsFormat();

        dimension.DimensionSize = reader.ReadInt32();
        dimension.CalibrationOffset = reader.ReadDouble();
        dimension.CalibrationDelta = reader.ReadDouble();
        dimension.CalibrationElement = reader.ReadInt32();
        dimension.DescriptionLength = reader.ReadInt32();
        EnsureAvailable(reader, dimension.DescriptionLength, "Description length");
        byte[] descBytes = reader.ReadBytes(dimension.DescriptionLength);
        dimension.Description = System.Text.Encoding.Default.GetString(descBytes);
        dimension.UnitsLength = reader.ReadInt32();
        EnsureAvailable(reader, dimension.UnitsLength, "Units length");
        byte[] unitsBytes = reader.ReadBytes(dimension.UnitsLength);
        dimension.Units = System.Text.Encoding.Default.GetString(unitsBytes);

        return dimension;
    }

    private long[] ReadDataOffsetArrayFormat(Header header, BinaryReader reader)
    {
        // The data offset array must start exactly where the header says; any other position means
        // the dimension records were misread, so reading stops.
        if (reader.BaseStream.Position != header.OffsetArrayOffset)
        {
            throw new Exception("Fatal error: Got lost in the file.");
        }

        // The byte count is computed as a long so that a large count cannot overflow int:
        // 300,000,000 elements of 8 bytes make 2.4e9, beyond int.MaxValue. A negative count also
        // fails here.
        EnsureAvailable(reader, (long)header.TotalNumberElements * (header.Version == FileVersion.New ? 8 : 4), "Data offset array size");
        long[] dataOffsetArray = new long[header.TotalNumberElements];

        switch (header.Version)
        {
            case FileVersion.Old:
                for (int i = 0; i < header.TotalNumberElements; i++)
                {
                    // Old files store 32-bit offsets, which are widened to long so both layouts
                    // share one array type.
                    dataOffsetArray[i] = reader.ReadInt32();
                }
                break;
            case FileVersion.New:
                for (int i = 0; i < header.TotalNumberElements; i++)
                {
                    dataOffsetArray[i] = reader.ReadInt64();
                }
                break;
            case FileVersion.Unknown:
            default:
                throw new Exception($"ReadDataOffsetArrayFormat - file version has unknown value - \"{header.Version}\"");
        }

        return dataOffsetArray;
    }

    private long[] ReadTagOffsetArrayFormat(Header header, BinaryReader reader)
    {
        // No position check here: the tag offset array follows the data offset array directly, so
        // the stream is already at its start.
        EnsureAvailable(reader, (long)header.TotalNumberElements * (header.Version == FileVersion.New ? 8 : 4), "Tag offset array size");
        long[] tagOffsetArray = new long[header.TotalNumberElements];

        switch (header.Version)
        {
            case FileVersion.Old:
                for (int i = 0; i < header.TotalNumberElements; i++)
                {
                    tagOffsetArray[i] = reader.ReadInt32();
                }
                break;
            case FileVersion.New:
                for (int i = 0; i < header.TotalNumberElements; i++)
                {
                    tagOffsetArray[i] = reader.ReadInt64();
                }
                break;
            case FileVersion.Unknown:
            default:
                throw new Exception($"ReadTagOffsetArrayFormat - file version has unknown value - \"{header.Version}\"");
        }

        return tagOffsetArray;
    }

    #endregion

    #region Data

    /// <summary>
    /// The fixed part before the pixels is 50 bytes: two calibration triples of 8+8+4 bytes, a
    /// 2-byte type code and two 4-byte sizes. Codes 1 to 8 pick the element size, and 9, 10 or any
    /// other code throws.
    /// </summary>
    private Data2D Read2DData(BinaryReader reader)
    {
        Data2D data2d = new Data2D();

        data2d.CalibrationOffsetX = reader.ReadDouble();
        data2d.CalibrationDeltaX = reader.ReadDouble();
        data2d.CalibrationElementX = reader.ReadInt32();
        data2d.CalibrationOffsetY = reader.ReadDouble();
        data2d.CalibrationDeltaY = reader.ReadDouble();
        data2d.CalibrationElementY = reader.ReadInt32();
        data2d.DataType = (byte)reader.ReadInt16();
        data2d.ArraySizeX = reader.ReadInt32();
        data2d.ArraySizeY = reader.ReadInt32();

        switch (data2d.DataType)
        {
            // Unsigned Byte 1 byte
            case 1:
                // ArraySizeY is passed as the height and ArraySizeX as the width.
                data2d.ArrayBytes = Read2DArray<byte>(data2d.ArraySizeY, data2d.ArraySizeX, 1, reader);
                break;
            // Unsigned Integer 2 bytes
            case 2:
                data2d.ArrayBytes = Read2DArray<ushort>(data2d.ArraySizeY, data2d.ArraySizeX, 2, reader);
                break;
            // Quad Unsigned Integer 4 bytes
            case 3:
                data2d.ArrayBytes = Read2DArray<uint>(data2d.ArraySizeY, data2d.ArraySizeX, 4, reader);
                break;

            // Signed Byte 1 byte
            case 4:
                data2d.ArrayBytes = Read2DArray<sbyte>(data2d.ArraySizeY, data2d.ArraySizeX, 1, reader);
                break;
            // Signed Integer 2 bytes
            case 5:
                data2d.ArrayBytes = Read2DArray<short>(data2d.ArraySizeY, data2d.ArraySizeX, 2, reader);
                break;
            // Quad Signed Integer 4 bytes
            case 6:
                data2d.ArrayBytes = Read2DArray<int>(data2d.ArraySizeY, data2d.ArraySizeX, 4, reader);
                break;

            // Real 4 bytes
            case 7:
                data2d.ArrayBytes = Read2DArray<float>(data2d.ArraySizeY, data2d.ArraySizeX, 4, reader);
                break;
            // LongReal 8 bytes
            case 8:
                data2d.ArrayBytes = Read2DArray<double>(data2d.ArraySizeY, data2d.ArraySizeX, 8, reader);
                break;

            // Complex
            case 10:
            default:
                throw new Exception($"Read 2D data - unexpected data type - \"{data2d.DataType}\"");
        }

        return data2d;
    }

    /// <summary>
    /// dataSize is the byte width of one element. The total is computed as a long, for example 4096
    /// × 4096 × 4 = 67,108,864 bytes, and checked first against the bytes left in the file and then
    /// against Array.MaxLength. A zero height or width gives an empty array.
    /// </summary>
    private byte[] Read2DArray<T>(int height, int width, int dataSize, BinaryReader reader)
    {
        if (height < 0 || width < 0)
        {
            throw new Exception($"Read 2D data - unexpected array size - \"{width}x{height}\"");
        }

        long byteCount = (long)height * width * dataSize;
        EnsureAvailable(reader, byteCount, "Read 2D data - array length");
        if (byteCount > Array.MaxLength)
        {
            throw new Exception($"Read 2D data - array length has an unexpected value - \"{byteCount}\"");
        }

        int arrayLength = (int)byteCount;
        byte[] originArray = reader.ReadBytes(arrayLength);
        byte[] invertedArray = new byte[arrayLength];

        // Rows are copied in reverse order, so the output is flipped vertically: with height 3,
        // file row 0 lands at row 2, row 1 stays in place and row 2 lands at row 0. Bytes within a
        // row are copied unchanged, so elements keep the file's little-endian byte order. The int
        // offsets cannot overflow because the total already fits below Array.MaxLength.
        for (int y = 0; y < height; y++)
        {
            int sourceOffset = y * width * dataSize;
            int destinationOffset = (height - 1 - y) * width * dataSize;
            Buffer.BlockCopy(originArray, sourceOffset, invertedArray, destinationOffset, width * dataSize);
        }

        return invertedArray;
    }

    /// <summary>
    /// The fixed part is 26 bytes: 8+8+4 for calibration, 2 for the type code and 4 for the length.
    /// Unlike the 2D path, elements keep their file order with no flipping.
    /// </summary>
    private Data1D Read1DData(BinaryReader reader)
    {
        Data1D data1d = new Data1D();

        data1d.CalibrationOffsetX = reader.ReadDouble();
        data1d.CalibrationDeltaX = reader.ReadDouble();
        data1d.CalibrationElementX = reader.ReadInt32();
        data1d.DataType = (byte)reader.ReadInt16();
        data1d.ArraySizeX = reader.ReadInt32();

        switch (data1d.DataType)
        {
            // Unsigned Byte 1 byte
            case 1:
                data1d.ArrayBytes = Get1DArrayBytes<byte>(data1d.ArraySizeX, 1, reader);
                break;
            // Unsigned Integer 2 bytes
            case 2:
                data1d.ArrayBytes = Get1DArrayBytes<ushort>(data1d.ArraySizeX, 2, reader);
                break;
            // Quad Unsigned Integer 4 bytes
            case 3:
                data1d.ArrayBytes = Get1DArrayBytes<uint>(data1d.ArraySizeX, 4, reader);
                break;

            // Signed Byte 1 byte
            case 4:
                data1d.ArrayBytes = Get1DArrayBytes<sbyte>(data1d.ArraySizeX, 1, reader);
                break;
            // Signed Integer 2 bytes
            case 5:
                data1d.ArrayBytes = Get1DArrayBytes<short>(data1d.ArraySizeX, 2, reader);
                break;
            // Quad Signed Integer 4 bytes
            case 6:
                data1d.ArrayBytes = Get1DArrayBytes<int>(data1d.ArraySizeX, 4, reader);
                break;

            // Real 4 bytes
            case 7:
                data1d.ArrayBytes = Get1DArrayBytes<float>(data1d.ArraySizeX, 4, reader);
                break;
            // LongReal 8 bytes
            case 8:
                data1d.ArrayBytes = Get1DArrayBytes<double>(data1d.ArraySizeX, 8, reader);
                break;

            // Complex
            case 10:
            default:
                throw new Exception($"Read 1D data - unexpected data type - \"{data1d.DataType}\"");
        }

        return data1d;
    }

    /// <summary>
    /// Builds an arrayLength × dataSize grid in which row i holds the bytes of element i. Values
    /// pass through BinaryReader, which reads little-endian, and BitConverter.GetBytes, which
    /// writes in the machine's byte order, so on a little-endian machine each row equals the bytes
    /// in the file. dataSize must match the size of T, because the inner loops copy dataSize bytes
    /// from the GetBytes result. A negative length makes the checked count negative and throws.
    /// </summary>
    private byte[,] Get1DArrayBytes<T>(int arrayLength, int dataSize, BinaryReader reader)
    {
        EnsureAvailable(reader, (long)arrayLength * dataSize, "Read 1D data - array length");
        byte[,] bytesArray = new byte[arrayLength, dataSize];
        Type dataType = typeof(T);

        if (dataType == typeof(byte))
        {
            for (int i = 0; i < arrayLength; i++)
            {
                byte data = reader.ReadByte();

                bytesArray[i, 0] = data;
            }
        }
        else if (dataType == typeof(ushort))
        {
            for (int i = 0; i < arrayLength; i++)
            {
                byte[] data = BitConverter.GetBytes(reader.ReadUInt16());

                for (int j = 0; j < dataSize; j++)
                {
                    bytesArray[i, j] = data[j];
                }
            }
        }
        else if (dataType == typeof(uint))
        {
            for (int i = 0; i < arrayLength; i++)
            {
                byte[] data = BitConverter.GetBytes(reader.ReadUInt32());

                for (int j = 0; j < dataSize; j++)
                {
                    bytesArray[i, j] = data[j];
                }
            }
        }
        else if (dataType == typeof(sbyte))
        {
            for (int i = 0; i < arrayLength; i++)
            {
                sbyte data = reader.ReadSByte();

                // The cast keeps the bit pattern, so -1 is stored as 255.
                bytesArray[i, 0] = (byte)data;
            }
        }
        else if (dataType == typeof(short))
        {
            for (int i = 0; i < arrayLength; i++)
            {
                byte[] data = BitConverter.GetBytes(reader.ReadInt16());

                for (int j = 0; j < dataSize; j++)
                {
                    bytesArray[i, j] = data[j];
                }
            }
        }
        else if (dataType == typeof(int))
        {
            for (int i = 0; i < arrayLength; i++)
            {
                byte[] data = BitConverter.GetBytes(reader.ReadInt32());

                for (int j = 0; j < dataSize; j++)
                {
                    bytesArray[i, j] = data[j];
                }
            }
        }
        else if (dataType == typeof(float))
        {
            for (int i = 0; i < arrayLength; i++)
            {
                byte[] data = BitConverter.GetBytes(reader.ReadSingle());

                for (int j = 0; j < dataSize; j++)
                {
                    bytesArray[i, j] = data[j];
                }
            }
        }
        else if (dataType == typeof(double))
        {
            for (int i = 0; i < arrayLength; i++)
            {
                byte[] data = BitConverter.GetBytes(reader.ReadDouble());

                for (int j = 0; j < dataSize; j++)
                {
                    bytesArray[i, j] = data[j];
                }
            }
        }
        else
        {
            throw new Exception($"Unexpected array 1D data type - \"{dataType.FullName}\"");
        }

        return bytesArray;
    }

    #endregion

    #region Tag format

    /// <summary>
    /// Mirrors ReadDataset: the index is also checked against TagOffset.Length, then the stream
    /// seeks to the absolute tag offset. The tag kind comes from the header, and the reader it
    /// selects then checks the id stored in the tag itself.
    /// </summary>
    private TagFormatBase ReadDataTagFormat(int index, SerMetadataModel serMetadata, BinaryReader reader)
    {
        if (index < 0 || index >= serMetadata.Header.ValidNumberElements || index >= serMetadata.TagOffset.Length)
        {
            throw new Exception($"Read dataset - index has an unexpected value - \"{index}\"");
        }

        reader.BaseStream.Seek(serMetadata.TagOffset[index], SeekOrigin.Begin);

        switch (serMetadata.Header.TagType)
        {
            case TagType.TimeOnly:
                return ReadTimeOnlyTagFormat(reader);
            case TagType.PositionAndTime:
                return ReadTimeAndPositionTagFormat(reader);
            case TagType.Unknown:
            default:
                throw new Exception($"ReadDataTagFormat - unknown file tag type - \"{serMetadata.Header.TagType}\"");
        }
    }

    /// <summary>
    /// Eight bytes: a 2-byte id that must be 16722, 2 skipped bytes and a 4-byte time value.
    /// </summary>
    private TimeTagFormat ReadTimeOnlyTagFormat(BinaryReader reader)
    {
        TimeTagFormat timeTagFormat = new TimeTagFormat();

        timeTagFormat.TypeId = reader.ReadInt16();
        if (timeTagFormat.TypeId != 16722)
        {
            throw new Exception($"Reading time only tag format, unexpected tag type id - \"{timeTagFormat.TypeId}\"");
        }

        // These two bytes carry nothing used here, but they must be consumed so that the time is
        // read from the right place.
        reader.ReadInt16(); // Padding
        timeTagFormat.UnixTimeSeconds = reader.ReadInt32();

        return timeTagFormat;
    }

    /// <summary>
    /// Twenty-four bytes: a 2-byte id that must be 0x4142, 2 skipped bytes, a 4-byte time and two
    /// 8-byte positions.
    /// </summary>
    private TimePositionTagFormat ReadTimeAndPositionTagFormat(BinaryReader reader)
    {
        TimePositionTagFormat timePositionTagFormat = new TimePositionTagFormat();

        timePositionTagFormat.TypeId = reader.ReadInt16();
        if (timePositionTagFormat.TypeId != 0x4142)
        {
            throw new Exception($"Reading time and position tag format, unexpected tag type id - \"{timePositionTagFormat.TypeId}\"");
        }

        reader.ReadInt16(); // Padding
        timePositionTagFormat.UnixTimeSeconds = reader.ReadInt32();
        timePositionTagFormat.PositionX = reader.ReadDouble();
        timePositionTagFormat.PositionY = reader.ReadDouble();

        return timePositionTagFormat;
    }

    #endregion

    /// <summary>
    /// Compares a requested count with Length minus Position, so it needs a seekable stream. With
    /// Length 1000 and Position 960, 40 bytes remain, so a request for 64 throws; a negative
    /// request throws as well. Callers pass long counts so that products of file values cannot wrap
    /// before the check.
    /// </summary>
    private static void EnsureAvailable(BinaryReader reader, long byteCount, string name)
    {
        long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
        if (byteCount < 0 || byteCount > remaining)
        {
            throw new Exception($"{name} has an unexpected value - \"{byteCount}\"");
        }
    }

    /// <summary>
    /// Both public reads already close the file in finally, and repeated Dispose calls on these
    /// stream objects do nothing.
    /// </summary>
    public void Dispose()
    {
        CleanupReader();
    }
}
