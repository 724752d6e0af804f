namespace com.calnoren.pstouch
{
	public enum enumAppMode
    {
        Scientific,
        Analytical,
        /// <summary>The "easy" mode AppSession checks for.</summary>
        EndUser
    }
}
