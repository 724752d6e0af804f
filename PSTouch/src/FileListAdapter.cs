using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace com.calnoren.pstouch
{
    /// <summary>
    /// Rows of the folder picker: one per entry of the listed folder ("..." for the parent, then the
    /// subfolders), each showing its display name with a folder or file icon.
    /// </summary>
    class FileListAdapter : BaseAdapter<KeyValuePair<string, FileSystemInfo>>
    {
        private readonly Context _context;
        private List<KeyValuePair<string, FileSystemInfo>> _items;

        public FileListAdapter(Context context, Dictionary<string, FileSystemInfo> directoryContents)
        {
            _context = context;
            _items = directoryContents.ToList();
        }

        public override int Count => _items.Count;

        public override KeyValuePair<string, FileSystemInfo> this[int position] => _items[position];

        public new KeyValuePair<string, FileSystemInfo> GetItem(int position) => _items[position];

        public override long GetItemId(int position) => position;

        /// <summary>Replaces the rows with the given folder contents.</summary>
        public void AddDirectoryContents(Dictionary<string, FileSystemInfo> directoryContents)
        {
            _items = directoryContents.ToList();
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView ?? _context.GetLayoutInflater().Inflate(Resource.Layout.device_file_list_view, parent, false);
            var item = _items[position];
            row.FindViewById<TextView>(Resource.Id.device_file_name).Text = item.Key;
            row.FindViewById<ImageView>(Resource.Id.device_file_icon).SetImageResource(item.Value.IsDirectory() ? Resource.Drawable.folder : Resource.Drawable.file);
            return row;
        }
    }

    static class FileSystemInfoExtensions
    {
        public static bool IsDirectory(this FileSystemInfo info) => (info.Attributes & FileAttributes.Directory) == FileAttributes.Directory;

        public static bool IsFile(this FileSystemInfo info) => !info.IsDirectory();

        /// <summary>Not hidden: no hidden attribute and no leading dot.</summary>
        public static bool IsVisible(this FileSystemInfo info) => (info.Attributes & FileAttributes.Hidden) == 0 && !info.Name.StartsWith(".");
    }
}
