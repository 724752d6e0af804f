/*
 * Token kinds for JSON text plus NaN; an unset value reads as Unknown.
 */
namespace CalnoRen.DataFiles
{
	public enum JsonToken
	{
		Unknown = 0,
		LeftBrace = 1,
		RightBrace = 2,
		Colon = 3,
		Comma = 4,
		LeftBracket = 5,
		RightBracket = 6,
		String = 7,
		Number = 8,
		True = 9,
		False = 10,
		Null = 11,
		NaN = 12,
	}
}
