namespace CalnoRen.CalbeNia.Utils
{
    using System.Collections.Generic;
    using System.Linq;
    using Android.App;
    using Android.Content;
    using Org.Json;

    /// <summary>
    /// A simple wrapper for saving and retrieving application preferences.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Gets the settings object.
        /// </summary>
        private ISharedPreferences preferences;
        protected Context Context;

        /// <summary>
        /// Initializes a new instance of the <see cref="Settings"/> class; application preferences are saved to 'name'.
        /// </summary>
        /// <param name="name">The location where to save the settings: name + '.xml'</param>
        public Settings(string name) {
            // Preferences are private to the app and stored under this name; different names give
            // separate stores.
            preferences = Application.Context.GetSharedPreferences(name, FileCreationMode.Private);
            Context = Application.Context;
        }

        /// <summary>
        /// Sets the collection of string.
        /// </summary>
        /// <param name="arrayName">Name of the array.</param>
        /// <param name="arrayCollection">The array collection.</param>
        public void SetStringCollection(string arrayName, List<string> arrayCollection) {
            // The list is stored as one JSON string, for example ["a","b"]. A key written this way
            // can only be read back through GetStringCollection.
            SetString(arrayName, new JSONArray(arrayCollection).ToString());
        }

        /// <summary>
        /// Gets the collection of string.
        /// </summary>
        /// <param name="arrayName">Name of the array.</param>
        /// <param name="defaultValues">The default values.</param>
        public List<string> GetStringCollection(string arrayName, string[] defaultValues) {
            var res = new List<string>();
            // The defaults are serialized to JSON only to feed the same parsing path; a stored
            // value that is not a JSON array makes the constructor throw.
            var jsnArray = new JSONArray(preferences.GetString(arrayName, new JSONArray(defaultValues.ToList()).ToString()));
            for (int i = 0; i < jsnArray.Length(); i++) {
                res.Add(jsnArray.GetString(i));
            }
            return res;
        }

        public string GetString(string name, string defaultVal) {
            return preferences.GetString(name, defaultVal);
        }

        public void SetString(string name, string val) {
            // Commit writes synchronously and blocks the caller until the value is saved.
            preferences.Edit().PutString(name, val).Commit();
        }

        public int GetInt(string name, int defaultVal) {
            return preferences.GetInt(name, defaultVal);
        }

        public void SetInt(string name, int val) {
            preferences.Edit().PutInt(name, val).Commit();
        }

        public float GetFloat(string name, float defaultVal) {
            return preferences.GetFloat(name, defaultVal);
        }

        public void SetFloat(string name, float val) {
            preferences.Edit().PutFloat(name, val).Commit();
        }

        public bool GetBool(string name, bool defaultVal) {
            return preferences.GetBoolean(name, defaultVal);
        }

        public void SetBool(string name, bool val) {
            preferences.Edit().PutBoolean(name, val).Commit();
        }
    }
}
