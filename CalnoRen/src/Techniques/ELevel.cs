using System.ComponentModel;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// The level when applying potential
    /// </summary>
    public class ELevel : EILevel
    {
        /// <summary>
        /// Potential level. It hides the base Level, so it never rescales when accessed as ELevel.
        /// </summary>
        [Description("E Level")]
        public new float Level
        {
            // Returns the stored value regardless of any current range.
            get { return _level; }
            set { _level = value; OnPropertyChanged(nameof(Level));}
        }
    }
}
