/*
 * Reads a DigitalMicrograph DM3 or DM4 file header, then walks its nested tag tree and flattens
 * the values into one dictionary keyed by dotted paths that start at "root". ParseData checks the
 * version and byte-order flag. ReadTagGroup and ReadTagEntry then recurse through the groups,
 * sharing fields that hold the current depth, each level's group name and each level's entry
 * counter. A data entry sets _curTagName and passes through ReadTagType and ReadAnyData, which
 * pick a primitive, string, struct or array reader by encoded type code. Large arrays are not
 * loaded: their byte size and file offset are stored and the stream skips past them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CyraVan.DigitalMicrograph.Enums;
using CyraVan.DigitalMicrograph.Utils;
using Serilog;

namespace CyraVan.DigitalMicrograph;

public class DigitalMicrographFileParser : IDisposable
{
    /// <summary>
    /// Same GUID string that DigitalMicrographPlugin.Id returns.
    /// </summary>
    private readonly Guid             _typeId = Guid.Parse("cdb65dac-4e14-4706-bdcb-3a4e30459370");
    private readonly ILogger          _log;
    /// <summary>
    /// Opened in the constructor and released by Dispose or the finalizer; the parse reads this one
    /// stream forward, and only array data is passed over by seeking.
    /// </summary>
    private          BReader          _fileReader;
    private          DMFileVersion    _dmVersion;
    /// <summary>
    /// True unless the header's byte-order flag is 0; the DM3 helper readers and string decoding
    /// branch on this field, not on BReader.LittleEndian.
    /// </summary>
    private          bool             _littleEndian;
    private          string           _filePath;
    /// <summary>
    /// Group name per nesting depth; index 0 holds "root" and GetGroupNameString joins entries 0
    /// through _curGroupLevel. The array length of 500 caps the nesting depth.
    /// </summary>
    private          string[]         _groupNameAtLevelX;
    /// <summary>
    /// Depth of the group being read; it is -1 before the root group, so the first ReadTagGroup
    /// raises it to 0.
    /// </summary>
    private          int              _curGroupLevel;
    /// <summary>
    /// Per-depth index of the last entry read; it is reset to -1 when a group starts, so the first
    /// entry is 0, and it names entries that have no name.
    /// </summary>
    private          int[]            _tagAtLevelX;
    /// <summary>
    /// Dotted key of the data entry being read; StoreTag calls beneath it use it as the key, and as
    /// the prefix for the .Size and .Offset keys.
    /// </summary>
    private          string           _curTagName;
    /// <summary>
    /// Flat result mapping each dotted tag path to its value.
    /// </summary>
    private          Dictionary<string, object> _tags;

    public DigitalMicrographFileParser(ILogger log, string file)
    {
        FileInfo fInfo = new FileInfo(file);
        // FileInfo.Length throws if the file does not exist; an empty file is rejected here before
        // any stream is opened.
        if (fInfo.Length == 0)
        {
            log?.Error( "File does not have any content [" + file +"]");
            throw new Exception( "File does not have any content [" + file +"]");
        }
        this._filePath        = file;
        // Read-only access with FileShare.Read lets other readers keep the file open at the same
        // time.
        this._fileReader      = new BReader(File.Open(this._filePath, FileMode.Open, FileAccess.Read, FileShare.Read));
        this._log             = log;
        this._littleEndian    = true;
        this._curGroupLevel   = -1;
        this._groupNameAtLevelX = new string[500];
        this._tagAtLevelX       = new int[500];
        this._curTagName        = "";
        this._tags              = new Dictionary<string, object>();
        this._tags.Clear();
    }

    /// <summary>
    /// The same dictionary instance that ParseData fills and returns.
    /// </summary>
    public Dictionary<string, object> Tags => this._tags;

    /// <summary>
    /// Closes the reader, and with it the file stream, when Dispose was not called; closing an
    /// already closed reader has no further effect.
    /// </summary>
    ~DigitalMicrographFileParser()
    {
        if (this._fileReader != null)
        {
            this._fileReader.Close();
            this._fileReader.Dispose();
        }
    }

    /// <summary>
    /// Reads the header and then the whole tag tree from the current stream position, so it expects
    /// a freshly constructed parser. A format error throws and leaves Tags partly filled.
    /// </summary>
    public Dictionary<string, object> ParseData()
    {
        this._log.Information("Parse:", this._filePath);
        // The first header value is the format version; only 3 and 4 are accepted.
        int version = BytesUtils.ReadDMInt(this._fileReader);
        switch (version)
        {
            case 3:
                this._dmVersion = DMFileVersion.DM3;
                break;
            case 4:
                this._dmVersion = DMFileVersion.DM4;
                break;
            default:
                this._log.Error("This is an invalid DM3/DM4 file");
                throw new Exception("This is an invalid DM3/DM4 file");
        }
        // Skips the header values that follow the version: one for DM3, two for DM4.
        if (this._dmVersion == DMFileVersion.DM3) {
            BytesUtils.ReadDMInt(this._fileReader);
        }
        else if (this._dmVersion == DMFileVersion.DM4) {
            BytesUtils.ReadDMInt(this._fileReader);
            BytesUtils.ReadDMInt(this._fileReader);
        }
        // Byte-order flag: 1 selects little-endian reads and 0 big-endian; any other value means
        // the file is not recognised.
        int byteOrder = BytesUtils.ReadDMInt(this._fileReader);
        switch (byteOrder) {
            case 1:
                this._littleEndian           = true;
                this._fileReader.LittleEndian = true;
                break;
            // Only the parser field changes here; BReader.LittleEndian keeps its initial true
            // value.
            case 0:
                this._littleEndian = false;
                break;
            default:
                this._log.Error("This does not seem to be a DM3 file");
                throw new IOException("This does not seem to be a DM3 file");
        }
        // Level 0 name, which prefixes every key, e.g. root.ImageList.1.Name.
        this._groupNameAtLevelX[0] = "root";
        ReadTagGroup();
        return this._tags;
    }

    /// <summary>
    /// Reads one group at depth _curGroupLevel+1: its header bytes, a tag count (int in DM3, long
    /// in DM4), then that many entries. An entry may recurse into a nested group, and the depth is
    /// restored afterwards.
    /// </summary>
    private void ReadTagGroup()
    {
        this._curGroupLevel++;
        this._tagAtLevelX[this._curGroupLevel] = -1;
        // Non-root DM4 groups carry 8 extra bytes before their header, which are skipped; the root
        // group has none.
        if (this._dmVersion == DMFileVersion.DM4 && this._groupNameAtLevelX[this._curGroupLevel] != "root")
            this._fileReader.ReadBytes(8);
        // Two single-byte group flags are read and discarded.
        this._fileReader.ReadByte();
        this._fileReader.ReadByte();
        long tagCount;
        switch (this._dmVersion)
        {
            case DMFileVersion.DM3:
                tagCount = BytesUtils.ReadDMInt(this._fileReader);
                break;
            case DMFileVersion.DM4:
                tagCount = BytesUtils.ReadDMLong(this._fileReader);
                break;
            default:
                this._log.Error("Invalid DM file version.");
                throw new Exception("Invalid DM file version.");
        }
        // A count of zero or less reads no entries.
        for (int index = 0; index < tagCount; ++index)
            ReadTagEntry();
        this._curGroupLevel--;
    }

    /// <summary>
    /// Reads one entry: a type byte, a name, then either data (21) or a nested group (20). Any
    /// other type byte returns after the name with nothing more read.
    /// </summary>
    private void ReadTagEntry()
    {
        byte  entryType  = this._fileReader.ReadByte();
        // Counting before naming gives an unnamed entry its 0-based position: the third entry in a
        // group, if unnamed, is named "2".
        this._tagAtLevelX[this._curGroupLevel]++;
        // The name length is a 16-bit value; a length of 0 means the entry has no name.
        int nameLength =BytesUtils.ReadDMShort(this._fileReader);
        string tagName;
        if (nameLength != 0)
            tagName =BytesUtils.ReadDMString(this._fileReader, nameLength);
        else
            tagName = this._tagAtLevelX[this._curGroupLevel].ToString();
        if (entryType == 21)
        {
            // The key is the full group path plus the entry name; e.g. at depth 1 under group
            // ImageList, the entry Name gives root.ImageList.Name.
            this._curTagName = this.GetGroupNameString() + "." + tagName;
            ReadTagType();
        }
        else
        {
            if (entryType != 20)
                return;
            // Guards the fixed-size per-level arrays before descending: with 500 slots, a group at
            // depth 499 cannot hold another group.
            if (this._curGroupLevel + 1 >= this._groupNameAtLevelX.Length)
            {
                this._log.Error("adr, 0x" + this._fileReader.BaseStream.Position.ToString("X") + ": Tag groups nested too deeply");
                throw new IOException("adr, 0x" + this._fileReader.BaseStream.Position.ToString("X") + ": Tag groups nested too deeply");
            }
            // The child's name goes in the next slot before ReadTagGroup raises _curGroupLevel to
            // it.
            this._groupNameAtLevelX[this._curGroupLevel + 1] = tagName;
            ReadTagGroup();
        }
    }

    /// <summary>
    /// Joins the group names from root to the current depth with dots; at depth 0 the result is
    /// just "root".
    /// </summary>
    private string GetGroupNameString()
    {
        string str = this._groupNameAtLevelX[0];
        for (int index = 1; index <= this._curGroupLevel; ++index)
            str = str + "." + this._groupNameAtLevelX[index];
        return str;
    }

    /// <summary>
    /// Reads the fixed delimiter that opens every data entry, after skipping 8 extra bytes in DM4,
    /// and throws if it does not match.
    /// </summary>
    private void ReadTagType()
    {
        if (this._dmVersion == DMFileVersion.DM4)
            this._fileReader.ReadBytes(8);
        if (BytesUtils.ReadDMInt(this._fileReader) != 623191333)
        {
            this._log.Error("Tag Type delimiter not %%%%");
            throw new Exception("Tag Type delimiter not %%%%");
        }
        ReadAnyData();
    }

    /// <summary>
    /// Reads the type header and dispatches on it. A code with a positive size is read as one
    /// primitive value; 15 (struct), 18 (string) and 20 (array) are handled below; any other code
    /// throws, including 0, whose size is 0.
    /// </summary>
    private void ReadAnyData()
    {
        long encodedType = 0;
        switch (this._dmVersion)
        {
            case DMFileVersion.DM3:
                // A leading value is discarded before the encoded type; both are ints in DM3 and
                // longs in DM4.
                BytesUtils.ReadDMInt(this._fileReader);
                encodedType =BytesUtils.ReadDMInt(this._fileReader);
                break;
            case DMFileVersion.DM4:
                BytesUtils.ReadDMLong(this._fileReader);
                encodedType =BytesUtils.ReadDMLong(this._fileReader);
                break;
        }
        int typeSize = this.EncodedTypeSize(encodedType);
        if (typeSize > 0)
        {
            this.StoreTag(this._curTagName, this.ReadNativeData(encodedType));
        }
        else
        {
            switch (encodedType)
            {
                case 15:
                    this.ReadStructData(this.ReadStructTypes());
                    break;
                case 18:
                    // The string length is read as an int in both versions and counts bytes, not
                    // characters.
                    this.ReadStringData(BytesUtils.ReadDMInt(this._fileReader));
                    break;
                case 20:
                    this.ReadArrayData(this.ReadArrayTypes());
                    break;
                default:
                    this._log.Error("adr, 0x" + this._fileReader.BaseStream.Position.ToString("X") + ": Can't understand encoded type");
                    throw new Exception("adr, 0x" + this._fileReader.BaseStream.Position.ToString("X") + ": Can't understand encoded type");
            }
        }
    }

    /// <summary>
    /// Returns the element type list of an array: a struct element yields its field types, a nested
    /// array recurses into its own element types, and any other code yields a single entry.
    /// </summary>
    private List<long> ReadArrayTypes()
    {
        long arrayType = 0;
        switch (this._dmVersion)
        {
            case DMFileVersion.DM3:
                arrayType =BytesUtils.ReadDMInt(this._fileReader);
                break;
            case DMFileVersion.DM4:
                arrayType =BytesUtils.ReadDMLong(this._fileReader);
                break;
        }
        List<long> elementTypes = new List<long>();
        if (arrayType == 15)
            elementTypes = this.ReadStructTypes();
        else if (arrayType == 20)
            elementTypes = this.ReadArrayTypes();
        else
            elementTypes.Add(arrayType);
        return elementTypes;
    }

    /// <summary>
    /// Sums the element type sizes into an item size and multiplies by the array length. It then
    /// either decodes the bytes as a short string, or records the size and offset and seeks past
    /// the bytes.
    /// </summary>
    private void ReadArrayData(List<long> dataTypes) {
        long arrayLength = 0;
        switch (this._dmVersion)
        {
            case DMFileVersion.DM3:
                arrayLength = BytesUtils.ReadDMInt(this._fileReader);
                break;
            case DMFileVersion.DM4:
                arrayLength = BytesUtils.ReadDMLong(this._fileReader);
                break;
        }
        // Compute size in bytes
        int itemSize = 0;
        int dataType = 0;
        for (int index = 0; index < dataTypes.Count; ++index) {
            // dataType keeps the last element type, which the string test below uses together with
            // Count == 1.
            dataType = (int) dataTypes[index];
            int typeSize = this.EncodedTypeSize(dataType);
            itemSize += typeSize;
        }
        // E.g. 1024 elements of type 7, at 8 bytes each, give 8192 bytes.
        long bufferSize = arrayLength * itemSize;
        // An array of one 2-byte unsigned element type, shorter than 256 elements and outside
        // image data, is read as text: 10 elements give a 20-byte UTF-16 string stored under the
        // tag name.
        if (!this._curTagName.EndsWith("ImageData.Data") && dataTypes.Count == 1 && dataType == 4 && arrayLength < 256L) {
            this.ReadStringData((int) bufferSize);
        }
        else {
            // Other arrays are not loaded: the .Size and .Offset keys record where the bytes sit,
            // and the stream jumps to the first byte after them.
            this.StoreTag(this._curTagName + ".Size", bufferSize);
            this.StoreTag(this._curTagName + ".Offset", this._fileReader.BaseStream.Position);
            this._fileReader.BaseStream.Seek(this._fileReader.BaseStream.Position + bufferSize, SeekOrigin.Begin);
        }
    }

    /// <summary>
    /// Reads a struct definition: a discarded value, the field count, then for each field a
    /// discarded value and its type code. Widths are int in DM3 and long in DM4.
    /// </summary>
    private List<long> ReadStructTypes() {
        long       fieldCount = 0;
        switch (this._dmVersion) {
            case DMFileVersion.DM3:
                BytesUtils.ReadDMInt(this._fileReader);
                fieldCount =BytesUtils.ReadDMInt(this._fileReader);
                break;
            case DMFileVersion.DM4:
                BytesUtils.ReadDMLong(this._fileReader);
                fieldCount =BytesUtils.ReadDMLong(this._fileReader);
                break;
        }
        // Counts above 100 are rejected before any field is read.
        if (fieldCount > 100) {
            this._log.Error("Too many fields");
            throw new Exception("Too many fields");
        }
        List<long> fieldTypes = new List<long>();
        for (int index = 0; index < fieldCount; ++index) {
            switch (this._dmVersion) {
                case DMFileVersion.DM3:
                    BytesUtils.ReadDMInt(this._fileReader);
                    fieldTypes.Add(BytesUtils.ReadDMInt(this._fileReader));
                    break;
                case DMFileVersion.DM4:
                    BytesUtils.ReadDMLong(this._fileReader);
                    fieldTypes.Add(BytesUtils.ReadDMLong(this._fileReader));
                    break;
            }
        }
        return fieldTypes;
    }

    /// <summary>
    /// Reads each field as a primitive and stores them all as one string; three int fields 1, 2 and
    /// 3 give "{1,2,3}". A non-primitive field code makes ReadNativeData throw.
    /// </summary>
    private void ReadStructData(List<long> fieldTypes)
    {
        string s = "";
        for (int index = 0; index < fieldTypes.Count; ++index)
        {
            s += ReadNativeData(fieldTypes[index])?.ToString();
            if (index + 1 != fieldTypes.Count)
                s += ",";
        }
        StoreTag(_curTagName, "{" + s + "}");
    }

    /// <summary>
    /// Reads len bytes as UTF-16 in the file's byte order, stores the text under _curTagName and
    /// returns it.
    /// </summary>
    private string ReadStringData(int len)
    {
        // A zero or negative length returns an empty string and stores no tag.
        if (len <= 0)
            return new string("");
        // Rejects a length that runs past the end of the stream before the buffer is allocated.
        if (len > this._fileReader.BaseStream.Length - this._fileReader.BaseStream.Position)
        {
            this._log.Error("adr, 0x" + this._fileReader.BaseStream.Position.ToString("X") + ": String length exceeds file size");
            throw new IOException("adr, 0x" + this._fileReader.BaseStream.Position.ToString("X") + ": String length exceeds file size");
        }
        byte[] bytes  = new byte[len];
        this._fileReader.Read(bytes, 0, len);
        string s;
        if (this._littleEndian ) {
            try {
                s = Encoding.Unicode.GetString(bytes);
            }
            catch (Exception) {
                s = "";
                for (int index = 0; index < len; index += 2)
                    s += (char) ((bytes[index + 1] & byte.MaxValue) + (8 | bytes[index] & byte.MaxValue));
            }
        }
        else {
            try {
                s = Encoding.BigEndianUnicode.GetString(bytes);
            }
            catch (Exception) {
                s = "";
                for (int index = 0; index < len; index += 2)
                    s += (char) ((bytes[index] & byte.MaxValue) + (8 | bytes[index + 1] & byte.MaxValue));
            }
        }
        this.StoreTag(this._curTagName, s);
        return s;
    }

    /// <summary>
    /// Maps an encoded type code to its byte size: 0 gives 0, 2 and 4 give 2, 3, 5 and 6 give 4, 7,
    /// 11 and 12 give 8, and 8, 9 and 10 give 1. Every other code, including the compound codes 15,
    /// 18 and 20, gives -1.
    /// </summary>
    private int EncodedTypeSize(long encodedType)
    {
        int size = -1;
        if (encodedType <= 12L)
        {
            switch (encodedType)
            {
                case 0:
                    size = 0;
                    break;
                case 2:
                case 4:
                    size = 2;
                    break;
                case 3:
                case 5:
                case 6:
                    size = 4;
                    break;
                case 7:
                case 11:
                case 12:
                    size = 8;
                    break;
                case 8:
                case 9:
                case 10:
                    size = 1;
                    break;
            }
        }
        return size;
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException if the key already exists, so a repeated tag path
    /// stops the parse.
    /// </summary>
    private void StoreTag( string name, object value)
    {
        this._tags.Add(name, value);
    }

    /// <summary>
    /// In little-endian mode the low byte comes first: bytes 0x34 then 0x12 give 0x1234. Otherwise
    /// BytesUtils does the read.
    /// </summary>
    private short ReadShortDM3()
    {
        if (this._littleEndian ) {
            int low = this._fileReader.ReadByte();
            return (short) ((this._fileReader.ReadByte() << 8) + low);
        }
        return BytesUtils.ReadDMShort(this._fileReader);
    }

    /// <summary>
    /// In little-endian mode b1 is the lowest byte, so bytes 01 00 00 00 give 1.
    /// </summary>
    private int ReadIntDM3()
    {
        if (this._littleEndian) {
            int b1 = this._fileReader.ReadByte();
            int b2 = this._fileReader.ReadByte();
            int b3 = this._fileReader.ReadByte();
            int b4 = this._fileReader.ReadByte();
            if ((b1 | b2 | b3 | b4) < 0) {
                this._log.Error("DigitalMicrograph Read Int");
                throw new Exception("ReadIntDM3");
            }
            return (b4 << 24) + (b3 << 16) + (b2 << 8) + b1;
        }
        return BytesUtils.ReadDMInt(this._fileReader);
    }

    private short ReadUShortDM3() {
        if (this._littleEndian)
            return (short) (this._fileReader.ReadByte() | this._fileReader.ReadByte() << 8);
        return (short)BytesUtils.ReadDMUnsignedShort(this._fileReader);
    }

    /// <summary>
    /// GetBytes and ToSingle use the same host byte order, so the int's bit pattern becomes the
    /// float unchanged.
    /// </summary>
    private float ReadFloatDM3() {
        if (this._littleEndian)
            return BitConverter.ToSingle(BitConverter.GetBytes(this.ReadIntDM3()), 0);
        return BytesUtils.ReadDMFloat(this._fileReader);
    }

    /// <summary>
    /// Takes the 8 bytes as read and lets BitConverter interpret them in host byte order.
    /// </summary>
    private double ReadDoubleDM3()
    {
        if (this._littleEndian) {
            byte[]     bytes = new byte[8];
            this._fileReader.Read(bytes);
            return BitConverter.ToDouble(bytes, 0);
        }
        return BytesUtils.ReadDMDouble(this._fileReader);
    }

    /// <summary>
    /// Combines eight bytes with b0 lowest; e.g. 00 01 00 00 00 00 00 00 gives 256.
    /// </summary>
    private double ReadInt64DM3() {
        if (this._littleEndian) {
            byte b0  =this._fileReader.ReadByte();
            int  b1  =this._fileReader.ReadByte();
            int  b2  = this._fileReader.ReadByte();
            int  b3  = this._fileReader.ReadByte();
            int  b4  = this._fileReader.ReadByte();
            int  b5  = this._fileReader.ReadByte();
            int  b6  = this._fileReader.ReadByte();
            int  b7  = this._fileReader.ReadByte();
            if ((b0 | b1 | b2 | b3 | b4 | b5 | b6 | b7) < 0)
            {
                this._log.Error("DigitalMicrograph Read Long");
                throw new Exception("ReadDMLong ");
            }
            return (long) b0 | ((long) b1 << 8) | ((long) b2 << 16) | ((long) b3 << 24) | ((long) b4 << 32) | ((long) b5 << 40) | ((long) b6 << 48) | ((long) b7 << 56);
        }

        return BytesUtils.ReadDMLong(this._fileReader);
    }

    /// <summary>
    /// Reads one primitive by type code: 2 short, 3 and 5 int, 4 ushort, 6 float, 7 double, 8 bool,
    /// 9 char, 10 byte, and 11 and 12 as 64-bit values. An unknown code throws with the stream
    /// position.
    /// </summary>
    private object ReadNativeData(long encodedType)
    {
        object obj;
        if (encodedType == 2L)
            obj=this.ReadShortDM3();
        else if (encodedType == 3L)
            obj=this.ReadIntDM3();
        else if (encodedType == 4L)
            obj=(ushort) this.ReadUShortDM3();
        else if (encodedType == 5L)
            obj=this.ReadIntDM3();
        else if (encodedType == 6L)
            obj=this.ReadFloatDM3();
        else if (encodedType == 7L)
            obj=this.ReadDoubleDM3();
        else if (encodedType == 8L)
        {
            // Any nonzero byte is true.
            if (this._fileReader.ReadByte() == 0)
                obj= false;
            else
                obj= true;
        }
        else if (encodedType == 9L)
            obj=(char) this._fileReader.ReadByte();
        else if (encodedType == 11L)
            obj=this.ReadInt64DM3();
        else if (encodedType == 12L)
            obj=this.ReadInt64DM3();
        else
        {
            if (encodedType != 10L)
            {
                this._log.Error("adr: 0x" + this._fileReader.BaseStream.Position.ToString("X") + ": Unknown data type " + encodedType.ToString());
                throw new IOException("adr, 0x" + this._fileReader.BaseStream.Position.ToString("X") + ": Unknown data type " + encodedType.ToString());
            }
            obj=this._fileReader.ReadByte();
        }
        return obj;
    }

    /// <summary>
    /// Parses against the shared DateFormats list with the invariant culture, adjusts to universal
    /// time and marks the result as Utc.
    /// </summary>
    private DateTime FromStringToDate(string dateTime) {
        return DateTime.SpecifyKind(DateTime.ParseExact(dateTime, Nexus.Core.Shared.DateTimeUtils.DateFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal), DateTimeKind.Utc);
    }

    /// <summary>
    /// Closes the reader and its file stream; the finalizer does the same if this method is never
    /// called.
    /// </summary>
    public void Dispose()
    {
        if (this._fileReader != null)
        {
            this._fileReader.Close();
            this._fileReader.Dispose();
        }
    }
}
