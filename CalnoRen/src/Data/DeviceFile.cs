/*
 * Describes one entry of a device's file listing, either a folder or a measurement, with its
 * directory, name, size, timestamp and optional text content. One constructor parses a listing
 * record: its first line holds semicolon-separated metadata and the lines after it are the
 * content. The other constructor derives directory, name and timestamp from a bare path. When a
 * timestamp can't be parsed, it keeps the default DateTime.
 */
using System;
using System.Globalization;
using System.Linq;

namespace CalnoRen.Data
{
    public class DeviceFile
    {
        public readonly string Dir;
        public readonly string Name;
        public readonly DeviceFileType Type;
        public readonly DateTime Timestamp;

        /// <summary>
        /// Shared top-level entry: a folder with empty directory, name and content.
        /// </summary>
        static public DeviceFile Root = new DeviceFile();
        string Content_;
        public string Content { get { return Content_; } set { Content_ = value; } }
        public readonly ulong Size;

        public DeviceFile()
        {
            Dir = string.Empty;
            Name = string.Empty;
            Type = DeviceFileType.Folder;
            Timestamp = new DateTime();
            Content = string.Empty;
            Size = 0;
        }

        /// <summary>
        /// The metadata line is read as timestamp;type;size;name. With fewer than four fields the
        /// constructor returns early, leaving Name, Size, Type and Timestamp at their defaults
        /// while Dir and Content are already set.
        /// </summary>
        public DeviceFile(string dir, string rawStr, int formatVersion, bool utc = false)
        {
            Dir = dir;
            string[] splitted;
            string data;
            int splitChar = rawStr.IndexOf('\n');
            if (splitChar >= 0)
            {
                string meta = rawStr.Substring(0, splitChar);
                Content = rawStr.Substring(splitChar + 1);
                data = meta;
            }
            else
            {
                data = rawStr;
                Content = string.Empty;
            }
            splitted = data.Split(new char[] { ';' });
            if (splitted.Length < 4)
                return;

            try
            {
                // Convert.ToDateTime parses with the current culture, and when utc is set the
                // value is converted to local time.
                Timestamp = Convert.ToDateTime(splitted[0]);
                if (utc)
                    Timestamp = Timestamp.ToLocalTime();
            }
            catch (Exception)
            {
                //attempt to parse it form the filename, assuming PSSession file format
                try
                {
                    if (splitted.Length > 3)
                    {
                        // The name is cut at its first " v" and split on '-'. Pieces 1 to 3 are
                        // appended to the last '/'-segment of dir to form a yyyy-MM-dd-HHmmss
                        // string.
                        string[] tmp = splitted[3].Split(new string[] { " v" }, StringSplitOptions.None)[0].Split(new char[] { '-' });
                        string stamp = dir.Split(new char[] { '/' }).Last() + "-" + tmp[1] + "-" + tmp[2] + "-" + tmp[3];
                        Timestamp = DateTime.ParseExact(stamp, "yyyy-MM-dd-HHmmss", CultureInfo.InvariantCulture);
                    }
                }
                catch
                {//else attempt to parse it from the folder, must be a PSSession folder
                    try
                    {
                        // Last fallback: the directory must match /yyyy-MM-dd/ exactly. Any
                        // failure is swallowed.
                        Timestamp = DateTime.ParseExact(dir, "/yyyy-MM-dd/", CultureInfo.InvariantCulture);
                    }
                    catch { }
                }
            }
            // Only a type field of exactly "/" marks a folder. A non-numeric size makes
            // Convert.ToUInt64 throw, because this step is outside the try.
            Type = splitted[1] == "/" ? DeviceFileType.Folder : DeviceFileType.Measurement;
            Size = Convert.ToUInt64(splitted[2]);
            Name = splitted[3];
        }

        /// <summary>
        /// Splits the path at its last '/', so "/a/b" gives Dir "/a/" and Name "b". A path without
        /// '/' throws, and every entry built here is a measurement.
        /// </summary>
        public DeviceFile(string path, int formatVersion)
        {
            int lastIndexOf = path.LastIndexOf('/');
            if (lastIndexOf == -1)
                throw new Exception("Fault line on path");
            Type = DeviceFileType.Measurement; ;
            Dir = path.Substring(0, lastIndexOf + 1);
            Name = path.Substring(lastIndexOf + 1, path.Length - lastIndexOf - 1);
            try
            {
                string[] splittedPath = path.Split(new char[] { '/' });
                if (splittedPath.Length > 2)
                {
                    // Joins the second path segment with pieces 1 to 3 of the name's '-'-split
                    // part before " v". If the path is too short or parsing fails, Timestamp stays
                    // default.
                    string[] tmp = splittedPath[2].Split(new string[] { " v" }, StringSplitOptions.None)[0].Split(new char[] { '-' });
                    string stamp = splittedPath[1] + "-" + tmp[1] + "-" + tmp[2] + "-" + tmp[3];
                    Timestamp = DateTime.ParseExact(stamp, "yyyy-MM-dd-HHmmss", CultureInfo.InvariantCulture);
                }
            }
            catch { }
        }
    }
}
