/*
 * Converts text between its rich-text form and its saved form by replacing four substrings with
 * four others, all looked up from StringTable. Loading applies the same four pairs reversed, in
 * the same order.
 */
using System;

namespace CalnoRen
{
    public class RichTextConversions
    {
        public static string ConvertRichTextToSaveString(string stringToConvert)
        {
            string tmp = string.Empty; 

            // A null input skips every replacement and yields an empty string.
            if (stringToConvert != null)
            {
                tmp = stringToConvert;
                tmp = tmp.Replace(StringTable.Get(-932514119), StringTable.Get(-932524376));
                tmp = tmp.Replace(StringTable.Get(-932522737), StringTable.Get(-932548824));
                tmp = tmp.Replace(StringTable.Get(-932525359), StringTable.Get(-932548828));
                tmp = tmp.Replace(StringTable.Get(-932522636), StringTable.Get(-932548653));
            }

            string convertedString = tmp;
            return convertedString;
        }

        public static string ConvertLoadedStringToRichText(string stringToConvert)
        {
            // There is no null check here, so the input must not be null. The replacements run in
            // sequence, so each one sees the output of the one before.
            string tmp = stringToConvert;
            tmp = tmp.Replace(StringTable.Get(-932524376), StringTable.Get(-932514119));
            tmp = tmp.Replace(StringTable.Get(-932548824), StringTable.Get(-932522737));
            tmp = tmp.Replace(StringTable.Get(-932548828), StringTable.Get(-932525359));
            tmp = tmp.Replace(StringTable.Get(-932548653), StringTable.Get(-932522636));
            string convertedString = tmp;
            return convertedString;
        }
    }
}
