/*
 * Holds the shared state of a plotted series: its title, visibility, appearance, error text,
 * file-save state, finished flag and an optional integrity hash. The state can be written to JSON
 * two ways, streamed through ToJsonWriterAsync or built into a JsonBag, and read back through the
 * bag constructor or key by key through FromJsonReaderAsync. Property setters raise change events
 * that subscribers use to react. The hash is derived from GetNPoints and GetIQRValues, which
 * subclasses override. Dispose releases the appearance and clears every event subscription.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalnoRen.DataFiles;
using CalnoRen.Plottables;

namespace CalnoRen
{
    public class Plottable : IDisposable
    {
        /// <summary>
        /// Called once per key while reading an object, with the reader placed on that key. Title
        /// goes straight into the field, so the setter's length rule and TitleChanged are both
        /// skipped. Visible and unknown keys are ignored, and their values are not read here.
        /// </summary>
        internal async static Task FromJsonReaderAsync(JsonReader jr, Plottable p, DisplayProperty key)
        {
            switch (key)
            {
                case DisplayProperty.Appearance:
                    p.Appearance = await VisualSettings.VisualSettingsFromJson(jr).ConfigureAwait(false);
                    break;
                case DisplayProperty.Title:
                    p._title = await jr.ReadAsStringAsync().ConfigureAwait(false);
                    break;
                case DisplayProperty.Hash:
                    p.Hash = await jr.ReadAsBytesAsync().ConfigureAwait(false);
                    break;
                case DisplayProperty.Visible:
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes Appearance, Title and, when present, Hash. Visible is not written, and neither is
        /// any other state.
        /// </summary>
        public virtual async Task ToJsonWriterAsync(JsonWriter jw, CancellationToken cancellationToken)
        {
            await jw.WriteToObjectAsync(DisplayProperty.Appearance.ToString(), this.Appearance.ToJsonBag(), cancellationToken).ConfigureAwait(false);
            await jw.WriteToObjectAsync(DisplayProperty.Title.ToString(), Title, cancellationToken).ConfigureAwait(false);
            if (Hash != null) await jw.WriteToObjectAsync(DisplayProperty.Hash.ToString(), Hash, cancellationToken).ConfigureAwait(false);
        }

        public virtual JsonBag ToJsonBag()
        {
            JsonBag jsbag = new JsonBag();
            jsbag[DisplayProperty.Appearance.ToString()] = Appearance.ToJsonBag();
            jsbag[DisplayProperty.Title.ToString()] = Title;
            if(Hash != null) jsbag[DisplayProperty.Hash.ToString()] = Hash;
            return jsbag;
        }

        public Plottable() { }

        /// <summary>
        /// Title is set through the property, so a stored title that is empty or 100 characters or
        /// longer leaves the default "Series 1". Hash stays null when the key is absent.
        /// </summary>
        public Plottable(JsonBag bag, System.Version coreVersion)
        {
            this.Appearance = VisualSettings.FromJsonBag(bag.GetValue<JsonBag>(DisplayProperty.Appearance.ToString()), coreVersion);
            this.Title = bag.GetValue<string>(DisplayProperty.Title.ToString());
            if(bag.ContainsKey(DisplayProperty.Hash.ToString()))
            {
                this.Hash = bag.GetValueArray<byte>(DisplayProperty.Hash.ToString());
            }
        }

        public event EventHandler TitleChanged;

        public event EventHandler VisibleChanged;

        public event EventHandler SavedToFileChanged;

        protected virtual void OnSavedToFileChanged()
        {
            this.SavedToFileChanged?.Invoke((object)this, EventArgs.Empty);
        }

        private bool fSuspendSavedToFileChangedEvent = false;

        /// <summary>
        /// Only matters when SavedToFile is assigned its current value; a real change raises the
        /// event anyway.
        /// </summary>
        public bool SuspendSavedToFileChangedEvent
        {
            get { return fSuspendSavedToFileChangedEvent; }
            set { fSuspendSavedToFileChangedEvent = value; }
        }

        public event EventHandler AppearanceChanged;

        protected virtual void OnAppearanceChanged()
        {
            this.AppearanceChanged?.Invoke((object)this, EventArgs.Empty);
        }

        protected void OnTitleChanged()
        {
            this.TitleChanged?.Invoke((object)this, EventArgs.Empty);
        }

        protected virtual void OnVisibleChanged()
        {
            this.VisibleChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool _isInPlot = false;
        public bool IsInPlot
        {
            get => _isInPlot;
            set => _isInPlot = value;
        }

        protected bool _visible = true;
        /// <summary>
        /// VisibleChanged fires only when the value actually changes.
        /// </summary>
        public virtual bool Visible
        {
            get => _visible;
            set
            {
                var changed = this._visible != value;
                this._visible = value;
                if (changed) this.OnVisibleChanged();
            }
        }

        private CalnoRen.Plottables.VisualSettings _Appearance = new VisualSettings();
        public CalnoRen.Plottables.VisualSettings Appearance
        {
            get =>_Appearance;
            // Disposes the old settings object before replacing it, so callers must not keep using
            // the previous instance. AppearanceChanged fires on every assignment, even when the
            // same value is assigned again.
            set
            {
                if (_Appearance != null) Appearance.Dispose();
                _Appearance = value;
                this.OnAppearanceChanged();
            }
        }

        /// <summary>
        /// Skips VisibleChanged, so subscribers are not told about this change.
        /// </summary>
        public void SetVisibilityNoEvents(bool visible)
        {
            this._visible = visible;
        }

        private bool saveToSession = true;

        public bool SaveToSession
        {
            get => saveToSession;
            set => saveToSession = value;
        }

        private string savedToFilePath;

        public string SavedToFilePath
        {
            get => savedToFilePath;
            // Any non-empty path marks the series as saved, and null or "" clears the saved mark,
            // which can raise SavedToFileChanged.
            set
            {
                savedToFilePath = value;
                SavedToFile = !string.IsNullOrEmpty(savedToFilePath);
            }
        }

        private bool savedToFile = false;

        public bool SavedToFile
        {
            get => savedToFile;
            set
            {
                var changed = savedToFile != value;
                savedToFile = value;
                // The event fires on a real change, or on any assignment while events are not
                // suspended.
                if (changed || !SuspendSavedToFileChangedEvent) this.OnSavedToFileChanged();
            }
        }

        public event EventHandler Disposing;
        public event EventHandler<FinishedEventArgs> Finished;

        private string _title = "Series 1";
        public virtual string Title
        {
            get => this._title;
            set
            {
                // Values of length 1 to 99 are accepted; others keep the old title, yet
                // TitleChanged is still raised. A null value throws here.
                this._title = (value.Length > 0 && value.Length < 100) ? value : this._title;
                this.OnTitleChanged();
            }
        }

        private string _Error = string.Empty;
        public string Error
        {
            get  => this._Error;
            set
            {
                // Reuses TitleChanged, so subscribers that show the title are told about error
                // changes too.
                this._Error = value;
                this.OnTitleChanged();
            }
        }

        public byte[] Hash;

        protected bool GenHash = false;

        /// <summary>
        /// Returns null when there are no points or no IQR values. Otherwise it needs at least
        /// three IQR values, because the loop reads indexes 0 to 2. For example, with npoints 4 and
        /// iqr [1,2,3], the loop appends 4.000000000, 0.500000000, 8.000000000 and 0.750000000, and
        /// that ASCII text is then encrypted.
        /// </summary>
        internal byte[] ComputeHashBytes()
        {
            int npoints = this.GetNPoints();
            double[] iqr = this.GetIQRValues();

            if (iqr == null || npoints == 0)
                return null;

            string combi = string.Empty;

            for (int i = 0; i < 2; i++)
            {
                combi += (iqr[i] * npoints).ToString("F9", System.Globalization.CultureInfo.InvariantCulture);
                combi += (iqr[i + 1] / npoints).ToString("F9", System.Globalization.CultureInfo.InvariantCulture);
            }

            return AesEncryptor.Encrypt(Encoding.ASCII.GetBytes(combi));
        }

        private byte[] GetPassHash()
        {
            return new System.Collections.Generic.List<byte>(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }).Select(a=> (byte)(a^0x1a)).ToArray();
        }

        /// <summary>
        /// Recomputes Hash only when the encrypted pass matches the bytes from GetPassHash.
        /// Otherwise Hash is left unchanged.
        /// </summary>
        public void NewHash(char[] pass)
        {
            if(ArrayHelpers.ArraysEqual(GetPassHash(), AesEncryptor.Encrypt(Encoding.ASCII.GetBytes(pass))))
            {
                Hash = ComputeHashBytes();
            }
        }

        /// <summary>
        /// Compares the stored hash with a fresh one, so it turns false once the points or IQR
        /// values change. It is also false while ComputeHashBytes returns null.
        /// </summary>
        public bool ValidHash
        {
            get
            {
                if (Hash == null) return false;
                return ArrayHelpers.ArraysEqual(Hash, ComputeHashBytes());
            }
        }

        /// <summary>
        /// The base class has no data, so ComputeHashBytes returns null unless a subclass overrides
        /// both methods.
        /// </summary>
        protected virtual double[] GetIQRValues() { return null; }
        protected virtual int GetNPoints() { return 0; }

        private float _OCPValue = 0f;
        public virtual float OCPValue => this._OCPValue;
        internal virtual void SetOcpValue(float value)
        {
            this._OCPValue = value;
        }

        private bool _finished = false;

        /// <summary>
        /// The flag is set before handlers run, so IsFinished already reads true inside them.
        /// </summary>
        public void OnFinished(bool redraw = true)
        {
            this._finished = true;
            this.Finished?.Invoke(this, new FinishedEventArgs(redraw));
        }
        public bool IsFinished => this._finished;

        public class FinishedEventArgs : EventArgs
        {
            public bool Redraw;

            public FinishedEventArgs(bool redraw)
            {
                this.Redraw = redraw;
            }
        }

        private int _MuxChannel = -1;
        public int MuxChannel { get => _MuxChannel;  set => _MuxChannel = value; }

        /// <summary>
        /// Handlers are cleared after Disposing is raised, so subscribers hear about disposal and
        /// are then released. Events raised after this point reach no one.
        /// </summary>
        public virtual void Dispose()
        {
            Appearance?.Dispose();
            Disposing?.Invoke(this, EventArgs.Empty);
            Disposing = null;
            Finished = null;
            TitleChanged = null;
            VisibleChanged = null;
            SavedToFileChanged = null;
            AppearanceChanged = null;
        }
    }
}
