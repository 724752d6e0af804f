namespace CalnoRen.Comm
{
	public enum MuxType
	{
		AuxAddress = 0,
		Protocol = 1,
    }
}
