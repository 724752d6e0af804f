// The app's screens (FilePickerActivity, FolderPickerActivity ...) are internal; the tests check which one is on top.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PSTouch.Tests")]
