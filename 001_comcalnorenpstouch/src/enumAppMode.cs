namespace com.calnoren.pstouch
{
	public enum enumAppMode
    {
        /// <summary>
        /// Only Scientific and Analytical are defined.
        /// </summary>
        Scientific,
        Analytical
    }
}
