namespace CalnoRen.Comm
{
	public enum MuxType
	{
		None = -1,
		AuxAddress = 0,
		Protocol = 1,
    }
}
