using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;
using AndroidX.Fragment.App;

namespace com.calnoren.pstouch
{
    class FolderListFragment : ListFragment
    {
        private FileListAdapter _adapter;
        private FolderPickerActivity folderPickerActivity;
        private DirectoryInfo _directory;
        public string DefaultInitialDirectory = "/";

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            folderPickerActivity = (FolderPickerActivity)Activity;
            DefaultInitialDirectory = folderPickerActivity.DefaultFolderPath;

            // Create an adapter to cover the contents of the current dir.
            _adapter = new FileListAdapter(Activity, new Dictionary<string, FileSystemInfo>());
            ListAdapter = _adapter;
        }

        public override void OnListItemClick(Android.Widget.ListView l, Android.Views.View v, int position, long id)
        {
            
            var selectedFile = _adapter.GetItem(position);
            // Tapping a folder or "..." opens it; tapping a non-directory entry leaves the listing
            // unchanged.
            if (!selectedFile.Value.IsFile())
                RefreshFilesList(selectedFile.Value.FullName);
            base.OnListItemClick(l, v, position, id);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Each resume lists the starting folder again, which drops whatever folder the user
            // had opened before.
            RefreshFilesList(DefaultInitialDirectory);
        }

        public void RefreshFilesList(string directory)
        {
            // Get a dictionary which maintains our dir. mappings for display - subdirs and also the dir. above (if there is one).
            Dictionary<string, FileSystemInfo> directoryList = new Dictionary<string, FileSystemInfo>();
            var newDir = new DirectoryInfo(directory);

            // Get a listing of the visible subdirectories and add them to our dictionary for display.
            
            try
            {
                // The "..." entry lets the user climb one level; the root has no parent and so
                // gets no such entry.
                if (newDir.Parent != null)
                    directoryList.Add("...", newDir.Parent);

                // Only visible subdirectories are listed; files are skipped, so the list only ever
                // offers folders.
                foreach (var dir in newDir.GetFileSystemInfos().Where(item => item.IsVisible()))
                {
                    if (dir.IsDirectory())
                        directoryList.Add(dir.Name, dir);
                }
                
                // The path shown always ends in "/" so a new folder name can be appended directly;
                // Substring(1) keeps the root "/" from counting as a trailing slash.
                folderPickerActivity.FindViewById<Android.Widget.TextView>(Resource.Id.tv_SelectedDirPath).Text = newDir.FullName + (newDir.FullName.Substring(1).EndsWith("/") ? "" : "/");
                folderPickerActivity.FindViewById<Android.Widget.TextView>(Resource.Id.tb_input_Directory_Path).Text = newDir.FullName + (newDir.FullName.Substring(1).EndsWith("/") ? "" : "/");
            }
            catch (Exception)
            {
                // Any failure to read the folder falls back to external storage; if that path also
                // fails, the listing stops there.
                Android.Widget.Toast.MakeText(Activity, "Problem retrieving contents of " + directory + ". Reverting to root directory." , Android.Widget.ToastLength.Long).Show();
                var fallbackDirectory = Android.OS.Environment.ExternalStorageDirectory.Path;
                if (directory == fallbackDirectory)
                    return;
                DefaultInitialDirectory = fallbackDirectory;
                RefreshFilesList(DefaultInitialDirectory);

                return;
            }
            
            // The adapter is only updated after a listing succeeds, so a failed listing leaves the
            // previous contents on screen.
            _directory = newDir;
            _adapter.AddDirectoryContents(directoryList);
            ListView.RefreshDrawableState();
        }
    }
}
