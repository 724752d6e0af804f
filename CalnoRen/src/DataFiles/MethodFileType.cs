/*
 * Method file kinds; Unknown is -1, so an unset, zero value reads as MethodFileOldPms.
 */
namespace CalnoRen.DataFiles
{
	public enum MethodFileType
	{
		MethodFileOldPms = 0,
		MethodFileOldPmt = 1,
		MethodFile2 = 2,
		Unknown = -1,
	}
}
