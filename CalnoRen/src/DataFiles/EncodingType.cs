/*
 * UTF8BOM is 0, so an unset value means UTF8BOM, not UTF8, which is 5.
 */
namespace CalnoRen.DataFiles
{
	public enum EncodingType
	{
		UTF8 = 5,
		UTF8BOM = 0,
		UTF16LE = 1,
		UTF16BE = 2,
		UTF16LEBOM = 3,
		UTF16BEBOM = 4,
	}
}
