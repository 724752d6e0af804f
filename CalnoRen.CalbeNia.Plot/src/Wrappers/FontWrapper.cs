namespace CalnoRen.CalbeNia.Plot.Wrappers
{
	/// <summary>
	/// Font wrapper.
	/// </summary>
    public class FontWrapper
    {
        /// <summary>
        /// Backing variable.
        /// </summary>
        private bool _Bold;

        /// <summary>
        /// Gets and sets weter or not the font is bold.
        /// </summary>
        public bool Bold { get { return this._Bold; } set { this._Bold = value; } }

        /// <summary>
        /// Backing variable.
        /// </summary>
        private bool _Italic;

        /// <summary>
        /// Gets and sets weter or not the font is italic.
        /// </summary>
        public bool Italic { get { return this._Italic; } set { this._Italic = value; } }

        /// <summary>
        /// Backing variable.
        /// </summary>
        private string _Name;

        /// <summary>
        /// Gets and sets the name of the font.
        /// </summary>
        public string Name { get { return this._Name; } set { this._Name = value; } }

        /// <summary>
        /// Backing variable.
        /// </summary>
        private float _Size;

        /// <summary>
        /// Gets and sets the size of the font.
        /// </summary>
        public float Size { get { return this._Size; } set { this._Size = value; } }

        /// <summary>
        /// Backing variable.
        /// </summary>
        private bool _Strikeout;

        /// <summary>
        /// Gets and sets weter or not the font is strikeout.
        /// </summary>
        public bool Strikeout { get { return this._Strikeout; } set { this._Strikeout = value; } }

        /// <summary>
        /// Backing variable.
        /// </summary>
        private bool _Underline;

        /// <summary>
        /// Gets and sets weter or not the font is underlined.
        /// </summary>
        public bool Underline { get { return this._Underline; } set { this._Underline = value; } }

		/// <summary>
		/// Backing variable.
		/// </summary>
		private System.Drawing.Color _Color;

		/// <summary>
		/// Gets and sets the color of the font.
		/// </summary>
		public System.Drawing.Color Color { get { return this._Color; } set { this._Color = value; } }

		/// <summary>
		/// Backing variable.
		/// </summary>
		private TextAlignment _Alignment;

		/// <summary>
		/// Gets and sets the font alignment.
		/// </summary>
		public TextAlignment Alignment { get { return this._Alignment; } set { this._Alignment = value; } }


        /// <summary>
        /// Constructor.
        /// </summary>
        public FontWrapper(string name, float size, System.Drawing.Color color)
        {
            // Alignment always starts as LeftToRight; Bold, Italic, Strikeout and Underline keep
            // their default of false until they are set.
            this.Name = name;
            this.Size = size;
            this.Color = color;
			this.Alignment = TextAlignment.LeftToRight;
        }
    }
}
