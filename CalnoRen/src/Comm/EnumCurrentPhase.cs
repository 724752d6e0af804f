using CalnoRen;

namespace CalnoRen.Comm
{
    public enum EnumCurrentPhase
    {
        Cond1,
        Cond2,
        MeasE,
        ApplyVsOCP
    }

	/// <summary>
		/// Generic Event when communication status has changed.
		/// </summary>
		public delegate void StatusEventHandler(object sender,StatusEventArgs e);

        public enum EnumMode
        {
            /// <summary>
            /// Undetermined is -1 so that it stays apart from the valid modes.
            /// </summary>
            Undetermined = -1,
            Galvanostatic = 0,
            Potentiostatic = 1,
            Potentiometric = 2,
        }

}
