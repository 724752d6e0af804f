namespace CalnoRen.Techniques
{
    /// <summary>
    /// A UI hint of how the parameter should be displayed on the User Interface.
    /// </summary>
    public enum InputType
    {
        /// <summary>String input</summary>
        String,
        /// <summary>Boolean input, allows checkbox input</summary>
        Bool,
        /// <summary>Decimal number</summary>
        Decimal,
        /// <summary>Integer (whole) number</summary>
        Integer,
        /// <summary>Enum input</summary>
        Enum,
        /// <summary>Special custom input type. Control should be resolved programmatically.</summary>
        Custom,
        /// <summary>No input will be displayed. Control should be resolved programmatically.</summary>
        None
    }
}
