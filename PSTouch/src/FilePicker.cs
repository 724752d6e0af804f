using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using CalnoRen;
using CalnoRen.Data;
using CalnoRen.CalbeNia.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Android.Views.View;

namespace com.calnoren.pstouch
{
    /// <summary>
    /// Class that represents a device file for display in device file list.
    /// </summary>
    public class DeviceFileItem
    {
        /// <summary>
        /// Holds one device file for a list row. The checkbox reference is filled in by the
        /// adapter's GetView when the row is drawn and stays null until then, which is why the
        /// loops over items check it for null.
        /// </summary>
        public readonly string DeviceFileName;
        public readonly DeviceFile DeviceFile;
        public CheckBox CbSelectDeviceFile;
        public bool IsChecked;

        public DeviceFileItem(string deviceFileName, DeviceFile deviceFile)
        {
            DeviceFileName = deviceFileName;
            DeviceFile = deviceFile;
        }
    }
    /// <summary>
    /// Only one position at a time gets the highlight, tracked by _selectedItemPosition together
    /// with the selected and long-press flags.
    /// </summary>
    class DeviceFileListAdapter : BaseAdapter<DeviceFileItem>
    {
        private readonly Context _context;
        private List<DeviceFileItem> _deviceFileItemsList;
        private bool _isSelected;
        private bool _isCheckboxVisible;
        private int _selectedItemPosition;
        private bool _isLongPress;

        public override int Count
        {
            get
            {
                return _deviceFileItemsList.Count;
            }
        }

        public override DeviceFileItem this[int position]
        {
            get
            {
                return _deviceFileItemsList[position];
            }
        }

        /// <summary>
        /// Constructs the DeviceFileList adapter.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="deviceFileItemsList"></param>
        public DeviceFileListAdapter(Context context, List<DeviceFileItem> deviceFileItemsList)
        {
            _context = context;
            _deviceFileItemsList = deviceFileItemsList;
        }

        /// <summary>
        /// Gets the view from the specified list item at the specified position.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="convertView"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row view is reused when supplied, and a new one is inflated only when
            // there is none.
            View itemView = convertView;

            if (itemView == null)
            {
                itemView = _context.GetLayoutInflater().Inflate(Resource.Layout.device_file_list_view, parent, false);
            }
            // Set background color to transparent for all list items.
            itemView.SetBackgroundColor(Color.Transparent);
            DeviceFileItem deviceFile = this[position];


            // Only set background color of the selected device file list item.
            if (position == _selectedItemPosition)
            {
                // In single-select mode the highlight follows _isSelected. After a long press it
                // follows the row's checkbox state instead.
                if (!_isLongPress)
                {
                    itemView.SetBackgroundColor(_isSelected ? Color.LightBlue : Color.Transparent);
                }
                else
                {
                    itemView.SetBackgroundColor(deviceFile.IsChecked ? Color.LightBlue : Color.Transparent);
                }
            }


            // Rows are bound after the highlight step. The checkbox reference is taken from
            // whichever view now shows this item.
            itemView.FindViewById<TextView>(Resource.Id.device_file_name).Text = deviceFile.DeviceFileName;
            itemView.FindViewById<ImageView>(Resource.Id.device_file_icon).SetImageResource(deviceFile.DeviceFile.Type == DeviceFileType.Folder ? Resource.Drawable.folder : Resource.Drawable.file);
            deviceFile.CbSelectDeviceFile = itemView.FindViewById<CheckBox>(Resource.Id.select_device_file);
            deviceFile.CbSelectDeviceFile.Checked = deviceFile.IsChecked;
            deviceFile.CbSelectDeviceFile.Visibility = _isCheckboxVisible ? ViewStates.Visible : ViewStates.Invisible;

            return itemView;
        }

        /// <summary>
        /// Sets selected item parameters and refresh listview.
        /// </summary>
        /// <param name="isSelected"></param>
        /// <param name="selectedItemPosition"></param>
        public void SetSelected(bool isSelected, int selectedItemPosition)
        {
            this._isSelected = isSelected;
            this._selectedItemPosition = selectedItemPosition;
            this.NotifyDataSetChanged();
        }

        /// <summary>
        /// Displays the checkboxes and refresh listview.
        /// </summary>
        /// <param name="isVisible"></param>
        /// <param name="isLongPress"></param>
        public void DisplayCheckBoxes(bool isVisible, bool isLongPress)
        {
            this._isCheckboxVisible = isVisible;
            this._isLongPress = isLongPress;
            this.NotifyDataSetChanged();
        }

        /// <summary>
        /// Gets the item id.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public override long GetItemId(int position)
        {
            // The item id is simply the position.
            return position;
        }
    }
    /// <summary>
    /// Fragment where list of device files are shown.
    /// </summary>
    class DeviceFileListFragment : AndroidX.Fragment.App.ListFragment, IOnLongClickListener
    {
        #region Fields
        public string DefaultInitialDirectory = "/";
        public CalnoRen.Data.DeviceFile SelectedDeviceFile;
        private readonly List<DeviceFileItem> deviceFileItemsList = new List<DeviceFileItem>();
        public List<DeviceFile> SelectedDeviceFilesList = new List<DeviceFile>();
        private string SelectedDeviceFileName;
        public DeviceFileListAdapter DeviceFileListAdapter;
        private FilePickerActivity filePickerActivity;
        private string DefaultSelectedFilePathText = "Selected file path: ";
        private string SelectedDirectory;
        /// <summary>
        /// TimeClicked and ClickCount detect repeated clicks on files, and a gap of more than 3
        /// seconds resets the count.
        /// </summary>
        private DateTime TimeClicked = DateTime.Now;
        private int ClickCount = 0;
        #endregion

        /// <summary>
        /// A long click on a view opens the selected device file through the activity.
        /// </summary>
        public bool OnLongClick(View v)
        {
            filePickerActivity.OpenDeviceFile();
            return true;
        }

        /// <summary>
        /// Sets checkbox isChecked.
        /// </summary>
        /// <param name="isChecked"></param>
        public void SetSelectCheckBoxCheck(bool isChecked)
        {
            // The selection is rebuilt from scratch. Every item is counted, and drawn rows pick
            // up the new state when the list is refreshed.
            SelectedDeviceFilesList.Clear();
            foreach (DeviceFileItem deviceFileItem in deviceFileItemsList)
            {
                if (deviceFileItem != null)
                {
                    deviceFileItem.IsChecked = isChecked;
                    if (deviceFileItem.IsChecked)
                    {
                        SelectedDeviceFilesList.Add(deviceFileItem.DeviceFile);
                    }
                }
            }
            DeviceFileListAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Sets the devicefile checkbox visibility.
        /// </summary>
        /// <param name="isVisible"></param>
        public void SetCheckBoxVisibility(bool isVisible)
        {
            foreach (DeviceFileItem deviceFileItem in deviceFileItemsList)
            {
                if (deviceFileItem != null && deviceFileItem.CbSelectDeviceFile != null)
                {
                    deviceFileItem.CbSelectDeviceFile.Visibility = isVisible ? ViewStates.Visible : ViewStates.Invisible;
                }
            }
            DeviceFileListAdapter.DisplayCheckBoxes(isVisible, isVisible);
        }
        /// <summary>
        /// Called to do initial creation of the fragment.
        /// </summary>
        /// <param name="savedInstanceState"></param>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Gets the file picker activity.
            filePickerActivity = ((FilePickerActivity)Activity);

            // Sets the default path of the file picker activity as initial directory.
            DefaultInitialDirectory = filePickerActivity.DefaultPath;
            SelectedDirectory = DefaultInitialDirectory;

            // Sets the adapter that shows the List of Device Files.
            DeviceFileListAdapter = new DeviceFileListAdapter(Activity, deviceFileItemsList);

            // Set other widgets in FilePicker activity
            LinearLayout.LayoutParams param = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 90);
            (filePickerActivity.FindViewById<TextView>(Resource.Id.file_path).Parent as LinearLayout).LayoutParameters = param;
            filePickerActivity.FindViewById<TextView>(Resource.Id.file_path).Text = DefaultSelectedFilePathText;


            // Sets the adapter to be used by the list.
            ListAdapter = DeviceFileListAdapter;
        }

        /// <summary>
        /// Called after OnCreate() or after activity has been re-constracted after an action.
        /// </summary>
        /// <param name="savedInstanceState"></param>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            ListView.ItemLongClick += ListView_ItemLongClick;
        }

        /// <summary>
        /// Called after Item is long press
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="itemLongClickEventArgs"></param>
        private void ListView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs itemLongClickEventArgs)
        {
            // get the listItem's view
            View v = sender as View;

            // The first long press switches the picker into multi-select mode. Once in that mode,
            // further long presses behave like a normal click, which toggles the item.
            if (!filePickerActivity.IsLongPress)
            {

                // Entering multi-select starts from an empty selection before the pressed item is
                // toggled.
                SelectedDeviceFilesList.Clear();
                DeviceFileItem deviceFile = DeviceFileListAdapter[itemLongClickEventArgs.Position];
                SelectedDeviceFile = deviceFile.DeviceFile;

                filePickerActivity.IsLongPress = true;

                (filePickerActivity.FindViewById<TextView>(Resource.Id.file_path).Parent as LinearLayout).Visibility = ViewStates.Gone;


                EnableDeviceFileBrowserButtons(true);
                SetCheckBoxVisibility(true);
                CheckBox devicefileCheckbox = deviceFile.CbSelectDeviceFile;
                // The pressed item's checkbox is toggled, and the item is added only if it ends up
                // checked.
                devicefileCheckbox.Checked = deviceFile.IsChecked = !devicefileCheckbox.Checked;
                if (devicefileCheckbox.Checked)
                {
                    SelectedDeviceFilesList.Add(deviceFile.DeviceFile);
                }
                DeviceFileListAdapter.SetSelected(devicefileCheckbox.Checked, itemLongClickEventArgs.Position);
            }
            else
            {
                OnListItemClick(this.ListView, v, itemLongClickEventArgs.Position, itemLongClickEventArgs.Id);
            }
        }

        /// <summary>
        /// Called when an item in Listview is clicked.
        /// </summary>
        /// <param name="l"></param>
        /// <param name="v"></param>
        /// <param name="position"></param>
        /// <param name="id"></param>
        public async override void OnListItemClick(ListView l, View v, int position, long id)
        {
            DeviceFileItem deviceFile = DeviceFileListAdapter[position];

            // Sets the SelectedFile to the file that was clicked.
            SelectedDeviceFile = deviceFile.DeviceFile;
            if (SelectedDeviceFile.Type != CalnoRen.Data.DeviceFileType.Folder)
            {
                // A click more than 3 seconds after the previous one restarts counting. Two clicks
                // 2 seconds apart give ClickCount 2.
                if ((DateTime.Now - TimeClicked).TotalSeconds > 3)
                {
                    ClickCount = 0;
                }
                ClickCount+=1;
                TimeClicked = DateTime.Now;

                // In multi-select mode a click toggles the file's checkbox and keeps
                // SelectedDeviceFilesList in step with it.
                if (filePickerActivity.Action == "Open_Device_File" && filePickerActivity.IsLongPress)
                {
                    CheckBox devicefileCheckbox = deviceFile.CbSelectDeviceFile;
                    devicefileCheckbox.Checked = deviceFile.IsChecked = !devicefileCheckbox.Checked;
                    if (devicefileCheckbox.Checked)
                    {
                        SelectedDeviceFilesList.Add(deviceFile.DeviceFile);
                    }
                    else if (SelectedDeviceFilesList.Contains(deviceFile.DeviceFile))
                    {
                        SelectedDeviceFilesList.Remove(deviceFile.DeviceFile);
                    }

                    DeviceFileListAdapter.SetSelected(devicefileCheckbox.Checked, position);
                }
                else if (filePickerActivity.Action == "Open_Device_File" || ClickCount > 1)
                {
                    SelectedDeviceFileName = SelectedDeviceFile.Name;
                    EnableDeviceFileBrowserButtons(true);
                    DeviceFileListAdapter.SetSelected(true, position);
                    filePickerActivity.FindViewById<TextView>(Resource.Id.file_path).Text = DefaultSelectedFilePathText + SelectedDirectory + "/" + SelectedDeviceFileName;
                }
            }

            // If item clicked is a directory, browse the contents of that directory.
            else
            {
                // Opening a folder clears the single highlight before the folder's contents
                // replace the list.
                EnableDeviceFileBrowserButtons(false);
                DeviceFileListAdapter.SetSelected(false, position);

                // The new directory path is built by appending the folder name to the current
                // directory.
                SelectedDirectory = SelectedDirectory + "/" + SelectedDeviceFile.Name;
                await RefreshFilesList(SelectedDirectory);
                filePickerActivity.FindViewById<TextView>(Resource.Id.file_path).Text = DefaultSelectedFilePathText + SelectedDirectory + "/";
            }
            base.OnListItemClick(l, v, position, id);
        }

        private void EnableDeviceFileBrowserButtons(bool isEnabled)
        {

        }

        /// <summary>
        /// Called when the fragment is visible and actively running.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();

            // Refresh the list when it gains focus.
            await RefreshFilesList(SelectedDirectory);
        }

        /// <summary>
        /// Refreshes the list of available files in a directory.
        /// </summary>
        /// <param name="selectedDirectory"></param>
        public async Task RefreshFilesList(string selectedDirectory)
        {
            // Nothing happens without a connection, and the list keeps its previous contents.
            if (AppSession.Comm != null)
            {
                List<DeviceFileItem> newFileSystemItems = new List<DeviceFileItem>();
                CalnoRen.Data.DeviceFile item = new CalnoRen.Data.DeviceFile();

                try
                {
                    // Gets the list of deviceFiles in the selected directory.
                    List<DeviceFile> deviceFilesList = await AppSession.Comm.Run(c => c.ClientConnection.GetDeviceFilesAsync(selectedDirectory));
                    foreach (CalnoRen.Data.DeviceFile deviceFile in deviceFilesList)
                    {
                        // Null entries are skipped. The last non-null file is also remembered as
                        // the item.
                        if (deviceFile != null)
                        {
                            item = deviceFile;
                            newFileSystemItems.Add(new DeviceFileItem(deviceFile.Name, deviceFile));
                        }
                    }

                    if (!string.IsNullOrEmpty(selectedDirectory))
                    {
                        // Substring(1) skips the first character before checking for a trailing
                        // slash. "/data" is shown as "/data/", while "/data/" is shown unchanged.
                        filePickerActivity.FindViewById<TextView>(Resource.Id.file_path).Text = DefaultSelectedFilePathText + selectedDirectory + (selectedDirectory.Substring(1).EndsWith("/") ? "" : "/");
                    }
                    else
                    {
                        filePickerActivity.FindViewById<TextView>(Resource.Id.file_path).Text = DefaultSelectedFilePathText + selectedDirectory;
                    }

                    // SelectedDirectory is updated only once the listing has been processed
                    // without an exception.
                    SelectedDirectory = selectedDirectory;
                    EnableDeviceFileBrowserButtons(false);
                }
                catch (Exception)
                {
                    // If something fails, the picker falls back to the root directory and reloads
                    // it recursively, unless the root itself failed. The return then skips
                    // updating the list with partial results.
                    Toast.MakeText(Activity, "Problem retrieving contents of " + selectedDirectory + ". Reverting to root directory.", ToastLength.Long).Show();
                    if (selectedDirectory == DeviceFile.Root.Name)
                    {
                        return;
                    }
                    SelectedDirectory = DeviceFile.Root.Name;
                    await RefreshFilesList(SelectedDirectory);
                    return;
                }


                // This becomes the name of the last non-null file listed, or of a freshly
                // constructed DeviceFile when the directory is empty.
                SelectedDeviceFileName = item.Name;

                // The list is replaced in place because the adapter holds this same List instance.
                deviceFileItemsList.Clear();
                deviceFileItemsList.AddRange(newFileSystemItems);
                DeviceFileListAdapter.NotifyDataSetInvalidated();
                ListView.RefreshDrawableState();
            }
        }
    }
}
