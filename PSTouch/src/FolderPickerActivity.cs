/*
 * Runs a folder picker screen. It reads a starting path and an action string from the launching
 * intent and shows the path in two text views, then leaves browsing to the FolderListFragment in
 * the FolderPickerList container, which rewrites those same views as the user moves between
 * folders. The Select, Create and Delete buttons react to touch events: they change their
 * background on down and move, and act only on up. Select returns the path box text as the
 * activity result, while Create and Delete change the disk under the shown path and then ask the
 * fragment to relist it. Back instead copies the path into a settings field on
 * AppSession.SettingsActivity, chosen by the action.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;
using Android.Views;

namespace com.calnoren.pstouch
{

    [Activity(Label = "", MainLauncher = false, Theme = "@style/AppThemePhone", WindowSoftInputMode = SoftInput.AdjustResize)]    
    class FolderPickerActivity : FragmentActivity
    {
        /// <summary>
        /// Starting path taken from the intent; it is empty when the extra is absent.
        /// </summary>
        public string DefaultFolderPath = "";
        public string SelectedFolderPath = "";
        /// <summary>
        /// The caller's intent action. It is echoed on the result intent, and OnBackPressed uses it
        /// to pick which settings field receives the path.
        /// </summary>
        public string Action = "";

        /// <summary>
        /// Timestamp in ticks of the delete press that opened the current confirm window. Starting
        /// it interval seconds in the past makes the very first press count as a fresh first press
        /// rather than a confirmation.
        /// </summary>
        private long timeLastBackButtonPress = System.DateTime.Now.Ticks - interval * TimeSpan.TicksPerSecond;

        /// <summary>
        /// Presses counted inside the current window; deletion happens only when this reaches
        /// exactly 2.
        /// </summary>
        private int deleteClickCount = 0;
        /// <summary>
        /// Length in whole seconds of the delete confirm window. It is static, so the instance
        /// field initializer above can read it.
        /// </summary>
        private static int interval = 3;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            // A missing extra becomes an empty string rather than null, so later concatenation and
            // display never see null.
            DefaultFolderPath = Intent.GetStringExtra("DefaultFolderPath") ?? "";
            Action = Intent.Action;
            
            SetContentView(Resource.Layout.FolderPicker);
            // The path box is disabled so the user cannot type a path; its text changes only when
            // the list fragment refreshes it.
            FindViewById<TextView>(Resource.Id.tb_input_Directory_Path).Enabled = false;
            FindViewById<TextView>(Resource.Id.tb_input_Directory_Path).Text = DefaultFolderPath;
            // Until the user browses, the selected path is the default path as written into the
            // box.
            SelectedFolderPath = FindViewById<TextView>(Resource.Id.tb_input_Directory_Path).Text;
            FindViewById<TextView>(Resource.Id.tv_SelectedDirPath).Text = DefaultFolderPath;

            FindViewById<Button>(Resource.Id.btn_Select_Directory).Touch += new EventHandler<View.TouchEventArgs>(OnClick_Select_Directory);
            FindViewById<Button>(Resource.Id.btn_Create_directory).Touch += new EventHandler<View.TouchEventArgs>(OnClick_Create_Directory);

            // From Android 11 (API level R) on, everything in the ll_button row is removed and no
            // delete handler is attached; on earlier versions the delete button gets its handler.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                FindViewById<LinearLayout>(Resource.Id.ll_button).RemoveAllViews();
            }
            else
            {
                FindViewById<Button>(Resource.Id.btn_Delete).Touch += new EventHandler<View.TouchEventArgs>(OnClick_Delete_Directory);
            }
        }

        private void OnClick_Delete_Directory(object sender, View.TouchEventArgs touchEventArgs)
        {
            //touch down code
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.button_style_blue_border_base);
            }
            //touch move code
            if (touchEventArgs.Event.Action == MotionEventActions.Move)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.button_style_blue_border);                
            }
            //touch up code
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.button_style_blue_border);

                // The shown path normally ends with '/', because the list fragment appends one;
                // the parent computation below relies on that.
                string dirName = FindViewById<TextView>(Resource.Id.tv_SelectedDirPath).Text;

                long now = System.DateTime.Now.Ticks;
                // Whole seconds since the window opened; integer division truncates, so 2.9 s
                // counts as 2. This local name shadows the static field, hence the class-qualified
                // comparison below.
                long interval = (now - timeLastBackButtonPress) / TimeSpan.TicksPerSecond;

                // Outside the window, this press starts a new window, counts as the first press
                // and only warns.
                if (interval >= FolderPickerActivity.interval)
                {
                    deleteClickCount = 1;
                    Toast.MakeText(this, "Press again to delete directory " + dirName, ToastLength.Short).Show();
                    timeLastBackButtonPress = System.DateTime.Now.Ticks;
                }
                else if (interval < FolderPickerActivity.interval)
                {
                    deleteClickCount++;
                }


                // Only the second press inside the window deletes. A third press there raises the
                // count to 3 and does nothing until the window lapses.
                if (deleteClickCount == 2)
                {

                    DirectoryInfo dInfo = new DirectoryInfo(dirName);

                    try
                    {       //delete directory if it is not the PStouch folder or the storage root
                        // Refuses a folder named PStouch and the external storage root itself,
                        // which is compared as its path plus '/'.
                        if (!(dInfo.Name == "PStouch" || dirName == Android.OS.Environment.ExternalStorageDirectory.Path + "/"))
                        {
                            dInfo.Delete(true);
                            // Builds the parent path by dropping the last two split parts: the
                            // empty piece after the trailing '/' and the folder name. For
                            // /storage/emulated/0/Foo/ the parts are '', storage, emulated, 0, Foo
                            // and '', and the loop joins the first four into /storage/emulated/0/.
                            string[] dirSplit = dirName.Split('/');
                            var parentDir = "";
                            for (int i = 0; i < dirSplit.Length - 2; i++)
                            {
                                parentDir += dirSplit[i] + "/";
                            }
                            RefreshFileList(parentDir);
                        }
                        else
                        {
                            Toast.MakeText(this, "Cannot delete directory. Contains necessary resources.", ToastLength.Short).Show();
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception from the delete or from the relist lands here.
                        Toast.MakeText(this, "Directory could not be deleted. Make sure that the directory is located on the external storage (sd card) of the device.", ToastLength.Short).Show();
                    }
                    
                }
            }
        }

        private void OnClick_Select_Directory(object sender, View.TouchEventArgs touchEventArgs)
        {
            //touch down code
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.button_style_blue_border_base);
            }
            //touch move code
            if (touchEventArgs.Event.Action == MotionEventActions.Move)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.button_style_blue_border);               
            }
            //touch up code
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.button_style_blue_border);
                
                // The result is the path box text, which the list fragment keeps in step with the
                // shown folder, ending in '/'.
                SelectedFolderPath = FindViewById<EditText>(Resource.Id.tb_input_Directory_Path).Text;
                string selectedDirPath = FindViewById<TextView>(Resource.Id.tv_SelectedDirPath).Text;

                SendResult(SelectedFolderPath);
            }
        }

        private void OnClick_Create_Directory(object sender, View.TouchEventArgs touchEventArgs)
        {
            //touch down code
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.button_style_blue_border_base);
            }
            //touch move code
            if (touchEventArgs.Event.Action == MotionEventActions.Move)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.button_style_blue_border);                
            }
            //touch up code
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.button_style_blue_border);

                // The name must be a single path segment: blank names and any of / \ : * ? " < > |
                // are refused.
                string dirName = FindViewById<EditText>(Resource.Id.txt_input_dialog).Text;
                if (!string.IsNullOrWhiteSpace(dirName) &&
                    !dirName.Contains("/") && !dirName.Contains("\\") &&
                    !dirName.Contains(":") && !dirName.Contains("*") &&
                    !dirName.Contains("?") && !dirName.Contains("\"") &&
                    !dirName.Contains("<") && !dirName.Contains(">") &&
                    !dirName.Contains("|"))
                {
                    // The new folder is the shown path plus the name with no separator added, so
                    // this relies on the shown path ending in '/'.
                    DirectoryInfo dInfo = new DirectoryInfo(FindViewById<TextView>(Resource.Id.tv_SelectedDirPath).Text + dirName);

                    try
                    {
                        dInfo.Create();
                        string path = FindViewById<TextView>(Resource.Id.tv_SelectedDirPath).Text + FindViewById<EditText>(Resource.Id.txt_input_dialog).Text;
                        // After creating the folder, the list moves into it, and it becomes the
                        // shown and selected path.
                        RefreshFileList(path);
                    }
                    catch (Exception)
                    {
                        Toast.MakeText(this, "Directory could not be created, most likely the directory name was not valid.", ToastLength.Short).Show();
                    }
                }
                else
                {
                    Toast.MakeText(this, "Enter a directory name. Directory names may not contain the characters /  \\  :  *  ?  \"  <  >  | ", ToastLength.Long).Show();
                }
            }
        }

        /// <summary>
        /// Packs the chosen folder under the SelectedFolder extra with the caller's action, then
        /// closes the picker with an Ok result.
        /// </summary>
        public void SendResult(string selectedFolder)
        {
            Intent i = new Intent(this, typeof(Activity));
            i.SetAction(Action);
            i.PutExtra("SelectedFolder", selectedFolder);
            // SetResult must be called before finishing, otherwise it will not be attached to the activity that originally called the picker.
            SetResult(Result.Ok, i);

            Finish();
        }

        private void RefreshFileList(string directoryName)
        {
            // Looks up the list fragment in the FolderPickerList container and delegates the
            // relisting to it, which also rewrites both path views.
            var f = (FolderListFragment)SupportFragmentManager.FindFragmentById(Resource.Id.FolderPickerList);
            f.RefreshFilesList(directoryName);
        }

        public override void OnBackPressed()
        {

            // Back sets no result here. Instead the path box text is written straight into the
            // settings field that matches the action; any other action writes nothing.
            if (Action == "Autosave_Location_Browse")
            {
                AppSession.SettingsActivity.TxtAutoSaveFilePath.Text = this.FindViewById<EditText>(Resource.Id.tb_input_Directory_Path).Text;
            }
            else if (Action == "Recovery_Location_Browse")
            {
                AppSession.SettingsActivity.TxtRecoveryFilePath.Text = this.FindViewById<EditText>(Resource.Id.tb_input_Directory_Path).Text;
            }


            base.OnBackPressed();
        }
    }
}
