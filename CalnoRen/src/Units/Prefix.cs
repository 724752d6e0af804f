namespace CalnoRen.Units
{
    /// <summary>
    /// Represents a prefix that is used in SI prefixed units, used instead of using KeyValue pairs
    /// </summary>
    public struct Prefix
    {
        /// <summary>
        /// The factor by which a number that has been expressed in units with this prefix is multiplied to convert it to the base unit.
        /// </summary>
        public readonly double Factor;

        /// <summary>
        /// Hidden from the debugger because ToString already returns this symbol.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly string prefix;

        /// <summary>
        /// Initializes new instance of <see cref="Prefix"/>.
        /// </summary>
        /// <param name="factor">The factor by which a number that has been expressed in units with this prefix is multiplied to convert it to the base unit.</param>
        /// <param name="prefix">The prefix that is shown when using an SI prefixed unit with this prefix.</param>
        public Prefix(double factor, string prefix)
        {
            // A value in this prefix times Factor gives the base unit, e.g. 5 with kilo (1e3)
            // gives 5000.
            Factor = factor;
            // The symbol is kept exactly as given and returned by ToString unchanged.
            this.prefix = prefix;
        }

        /// <summary>
        /// Gets the prefix that is shown when using an SI prefixed unit with this prefix.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return prefix;
        }
    }
}
