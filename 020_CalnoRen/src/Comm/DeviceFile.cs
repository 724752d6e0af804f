using System;

namespace CalnoRen.Comm
{
    /// <summary>A file or folder in the file system of an instrument.</summary>
    public class DeviceFile
    {
        public DeviceFile(string directory, string name, long size, bool isDirectory)
        {
            Directory = directory ?? string.Empty;
            Name = name ?? string.Empty;
            Size = (ulong)size;
            IsDirectory = isDirectory;
        }

        public DeviceFile(string path, long size)
        {
            path = path ?? string.Empty;
            int i = path.LastIndexOf('/');
            Directory = i < 0 ? string.Empty : path.Substring(0, i);
            Name = i < 0 ? path : path.Substring(i + 1);
            Size = (ulong)size;
        }

        public string Directory { get; }
        public string Name { get; }
        public string Path => string.IsNullOrEmpty(Directory) ? Name : Directory + "/" + Name;
        public ulong Size { get; set; }
        public bool IsDirectory { get; }
        public DateTime Timestamp { get; set; }
        /// <summary>The text of the file once it is read from the device.</summary>
        public string Content { get; set; }

        public override string ToString() => Path;
    }
}
