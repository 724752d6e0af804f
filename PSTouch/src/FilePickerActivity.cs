using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace com.calnoren.pstouch
{
    /// <summary>
    /// Picks a file to open or a name to save under. Started with the action Open_File, Save_File or
    /// Export_Data_CSV and the extras Operation, DefaultPath, AllowedFileExtensions and FileName;
    /// it returns the action with FileName (the full path) and Operation. With Open_Device_File it
    /// lists the files on the connected instrument (DeviceFileListFragment).
    /// </summary>
    [Activity(Label = "", MainLauncher = false, Theme = "@style/AppThemePhone", WindowSoftInputMode = SoftInput.AdjustResize)]
    class FilePickerActivity : FragmentActivity
    {
        public string DefaultPath = "";
        public string Action = "";
        public bool IsLongPress;

        private string _operation;
        private string[] _allowedExtensions;
        private string _currentDirectory;
        private FileListAdapter _adapter;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Action = Intent.Action;
            _operation = Intent.GetStringExtra("Operation");
            DefaultPath = Intent.GetStringExtra("DefaultPath") ?? "/";
            _allowedExtensions = (Intent.GetStringExtra("AllowedFileExtensions") ?? "")
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            SetContentView(Resource.Layout.FilePicker);

            if (Action == "Open_Device_File")
            {
                SupportFragmentManager.PlaceFromLayout(Resource.Id.FilePickerList, new DeviceFileListFragment());
                return;
            }

            var fileName = FindViewById<EditText>(Resource.Id.file_name_input);
            fileName.Text = Path.GetFileName(Intent.GetStringExtra("FileName") ?? "");
            // Opening needs an existing file, so only saving lets the name be typed.
            fileName.Enabled = Action != "Open_File";

            _adapter = new FileListAdapter(this, new Dictionary<string, FileSystemInfo>());
            var list = FindViewById<ListView>(Resource.Id.FilePickerList);
            list.Adapter = _adapter;
            list.ItemClick += (s, e) =>
            {
                var item = _adapter.GetItem(e.Position).Value;
                if (item.IsDirectory())
                    RefreshFilesList(item.FullName);
                else
                    fileName.Text = item.Name;
            };

            FindViewById<Button>(Resource.Id.btn_file_select).Click += (s, e) =>
            {
                if (string.IsNullOrWhiteSpace(fileName.Text))
                {
                    Toast.MakeText(this, "Enter a file name", ToastLength.Short).Show();
                    return;
                }
                SendResult(Path.Combine(_currentDirectory, fileName.Text));
            };

            Directory.CreateDirectory(DefaultPath);
            RefreshFilesList(DefaultPath);
        }

        /// <summary>Lists the folder: "..." for its parent, its visible folders, then its files with an allowed extension.</summary>
        private void RefreshFilesList(string directory)
        {
            var dir = new DirectoryInfo(directory);
            var contents = new Dictionary<string, FileSystemInfo>();
            if (dir.Parent != null)
                contents.Add("...", dir.Parent);
            foreach (var d in dir.GetDirectories().Where(d => d.IsVisible()).OrderBy(d => d.Name))
                contents.Add(d.Name, d);
            foreach (var f in dir.GetFiles().Where(f => f.IsVisible() && (_allowedExtensions.Length == 0 || _allowedExtensions.Contains(f.Extension, StringComparer.OrdinalIgnoreCase))).OrderBy(f => f.Name))
                contents.Add(f.Name, f);
            _currentDirectory = Path.TrimEndingDirectorySeparator(dir.FullName);
            FindViewById<TextView>(Resource.Id.file_path).Text = _currentDirectory + "/";
            _adapter.AddDirectoryContents(contents);
        }

        private void SendResult(string path)
        {
            Intent i = new Intent();
            i.SetAction(Action);
            i.PutExtra("FileName", path);
            i.PutExtra("Operation", _operation);
            SetResult(Result.Ok, i);
            Finish();
        }

        /// <summary>Returns the device files ticked in the list (or the one selected) to the caller.</summary>
        public void OpenDeviceFile()
        {
            var fragment = (DeviceFileListFragment)SupportFragmentManager.FindFragmentById(Resource.Id.FilePickerList);
            var files = fragment.SelectedDeviceFilesList.Count > 0
                ? fragment.SelectedDeviceFilesList
                : new List<CalnoRen.Data.DeviceFile> { fragment.SelectedDeviceFile };
            Intent i = new Intent();
            i.SetAction(Action);
            i.PutExtra("FileName", string.Join(";", files.Where(f => f != null).Select(f => f.Name)));
            i.PutExtra("Operation", _operation);
            SetResult(Result.Ok, i);
            Finish();
        }
    }
}
