/*
 * Converts between a packed seven-digit image-type number and OpenCV MatType values, and picks a
 * date format for a list of timestamp strings. ImageMatTypesMapping is the table both conversions
 * read. GetImageDataType encodes a source byte and the matching ImageDataType into the number, and
 * GetMatType decodes the ImageDataType digits back into a MatType. CheckForDateFormat tests
 * candidate formats from DateTimeUtils, grouped by separator, against every string. When several
 * formats give different dates, it asks the user through IParserUIInteraction.
 */
using Nexus.Core.Data;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Signals;
using OpenCvSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Nexus.Core.Shared.Parser
{
    public class ParserUtils
    {
        /// <summary>
        /// Several keys map to the same MatType, for example CV_8U and CV_8UC1 both map to CV_8UC1.
        /// A reverse lookup by value therefore returns whichever matching entry the dictionary
        /// enumerates first.
        /// </summary>
        public static Dictionary<ImageDataType, MatType> ImageMatTypesMapping = new()
        {
            {ImageDataType.CV_8U, MatType.CV_8UC1},
            {ImageDataType.CV_8S, MatType.CV_8SC1},
            {ImageDataType.CV_8UC1, MatType.CV_8UC1},
            {ImageDataType.CV_8UC2, MatType.CV_8UC2},
            {ImageDataType.CV_8UC3, MatType.CV_8UC3},
            {ImageDataType.CV_8UC4, MatType.CV_8UC4},
            {ImageDataType.CV_8SC1, MatType.CV_8SC1},
            {ImageDataType.CV_8SC2, MatType.CV_8SC2},
            {ImageDataType.CV_8SC3, MatType.CV_8SC3},            
            {ImageDataType.CV_16U, MatType.CV_16U},
            {ImageDataType.CV_16UC1, MatType.CV_16UC1},
            {ImageDataType.CV_16UC2, MatType.CV_16UC2},
            {ImageDataType.CV_16UC3, MatType.CV_16UC3},            
            {ImageDataType.CV_16S, MatType.CV_16S},
            {ImageDataType.CV_16SC1, MatType.CV_16SC1},
            {ImageDataType.CV_16SC2, MatType.CV_16SC2},
            {ImageDataType.CV_16SC3, MatType.CV_16SC3},
            {ImageDataType.CV_32S, MatType.CV_32S},
            {ImageDataType.CV_32SC1, MatType.CV_32SC1},
            {ImageDataType.CV_32SC2, MatType.CV_32SC2},
            {ImageDataType.CV_32SC3, MatType.CV_32SC3},            
            {ImageDataType.CV_32F, MatType.CV_32F},
            {ImageDataType.CV_32FC1, MatType.CV_32FC1},
            {ImageDataType.CV_32FC2, MatType.CV_32FC2},
            {ImageDataType.CV_32FC3, MatType.CV_32FC3},            
            {ImageDataType.CV_64F, MatType.CV_64F},
            {ImageDataType.CV_64FC1, MatType.CV_64FC1},
            {ImageDataType.CV_64FC2, MatType.CV_64FC2},
            {ImageDataType.CV_64FC3, MatType.CV_64FC3}
        };        

        /// <summary>
        /// Maps number in format 1XX0YY0 to OpenCVCpp.MatType
        /// </summary>
        /// <param name="formattedNumber"></param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public static MatType GetMatType(uint formattedNumber)
        {
            // The number is read as its decimal digits. For example, 1050120 is seven characters
            // long, starts with 1 and ends with 0, and Substring(4,2) gives "12", the
            // ImageDataType value.
            var value = formattedNumber.ToString();
            if (value.Length != 7 || !value.StartsWith("1") || !value.EndsWith("0"))
               throw new ArgumentException($"Invalid format. The number must be in the '1XX0YY0' format.");

            var dataMatSetId = int.Parse(value.Substring(4,2)); // dataType
            // Digits that are not a defined ImageDataType, or a defined one missing from the
            // table, fall through to the NotImplementedException below.
            if (Enum.IsDefined(typeof(ImageDataType), (ImageDataType)dataMatSetId))
            {
                ImageDataType imageDataType = (ImageDataType)dataMatSetId;

                if (ImageMatTypesMapping.TryGetValue(imageDataType, out var mat))
                {
                    return mat;
                }
            }
            throw new NotImplementedException($"MatType mapping not found for ImageDataType {dataMatSetId}");
        }
        
        /// <summary>
        /// From OpenCVCpp Mat type and external mapping of Mat types convert to Nexus internal (unified) image data type
        /// </summary>
        /// <param name="dataType">Image data type from external mapping</param>
        /// <param name="internalTypesMapping">Mapping function for image data types in external source</param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public static uint GetImageDataType(byte dataType, Func<byte, MatType> internalTypesMapping)
        {
            // The caller's function turns the source byte into a MatType, which is then looked up
            // in reverse in the table.
            MatType openCvType = internalTypesMapping(dataType);
            // This runs before the existence check; when nothing matches, the default pair is
            // discarded because of the throw below.
            var imageDataType = ImageMatTypesMapping.FirstOrDefault(x => x.Value == openCvType);
            if (!ImageMatTypesMapping.ContainsValue(openCvType))
                throw new NotImplementedException($"MatType mapping not found for ImageDataType {openCvType}");
            // Example: dataType 5 with a key whose value is 12 gives "1"+"05"+"0"+"12"+"0" =
            // 1050120. A dataType or key of 100 or more adds a digit, and the result no longer
            // passes GetMatType's seven-character check.
            return UInt32.Parse($"1{dataType:D2}0{(int)imageDataType.Key:D2}0");
        }

        /// <summary>
        /// Checks if given parameter have valid datetime format for parsing.
        /// In case when multiple formats are valid, User will be asked to choose one from options.
        /// </summary>
        /// <param name="enumerable"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<string> CheckForDateFormat(IParserUIInteraction exHandler, IEnumerable<string> enumerable, string signalName)
        {
            var separators = "/.-";
            
            Dictionary<char, IEnumerable<string>> filteredFormats = new Dictionary<char, IEnumerable<string>>();

            foreach (var separator in separators)
            {
                // Each separator gets the formats that contain it somewhere after the first
                // character.
                filteredFormats.Add(separator, GetFilteredDateFormats(separator));
            }

            Dictionary<Guid, string> validDateFormats = new Dictionary<Guid, string>();
            Dictionary<Guid, DateTime> dateResults;

            foreach (var filteredFormat in filteredFormats)
            {
                // A separator group is tried only when every string's part before the first space
                // contains that separator past its first character.
                if (enumerable.All(x => x.Split(' ')[0].IndexOf(filteredFormat.Key) > 0))
                {
                    foreach (var format in filteredFormat.Value)
                    {
                        try
                        {
                            DateTime? previous = null;
                            foreach (var item in enumerable)
                            {
                                // ParseExact parses the whole string, time part included, while
                                // the separator check above looked only at the date part.
                                var actual = DateTime.ParseExact(item, format, CultureInfo.InvariantCulture); 
                                if(previous is not null)
                                {
                                    // TimeSpan.Days truncates, so any step from 24 hours up to
                                    // just under 48 hours counts. The first such consecutive pair
                                    // returns the format at once, without checking the rest of the
                                    // strings.
                                    if((actual - previous.Value).Days == 1)
                                    {
                                        return format;
                                    }
                                }
                                previous = actual;
                            }
                            // Reached only when every string parsed with no one-day step. Any
                            // parse failure jumps to the catch and drops the format.
                            validDateFormats.Add(Guid.NewGuid(), format);
                        }
                        catch (Exception ex)
                        {
                            //format didn`t match
                        }
                    }
                }
            }

            // With empty input, every format in every group is recorded, because the parse loop
            // does nothing, and First then throws.
            var firstDate = enumerable.First();

            // Each recorded format parses the first string, and formats giving the same DateTime
            // collapse to one Guid. For example, "01/02/2024" under dd/MM/yyyy and MM/dd/yyyy
            // gives two entries, 1 Feb and 2 Jan.
            dateResults = validDateFormats.ToDictionary(
                    kpv => kpv.Key,
                    kpv => DateTime.ParseExact(firstDate, kpv.Value, CultureInfo.InvariantCulture)
                ).GroupBy(kv => kv.Value) // Group by DateTime values
                .Select(group => group.First()) // Select only the first key for each group
                .ToDictionary(kv => kv.Key, kv => kv.Value); // Create a new dictionary with the selected entries

            // After grouping, the values are distinct, so this holds when exactly one date reading
            // remains; the first recorded format belongs to that reading.
            if (dateResults.Values.Distinct().Count() == 1 || dateResults.Count == 1)
            {
                return validDateFormats.FirstOrDefault().Value;
            }

            if (dateResults.Count > 1)
            {
                if (dateResults.Count == 2)
                {
                    var list = new List<DateTime>(dateResults.Values);
                    if (list[0].Equals(list[1]))
                    {
                        return validDateFormats[dateResults.Keys.First()];
                    }
                }
                Log.Debug("ASK OPTIONS " + String.Join(" | ", validDateFormats.Select(x => x.Key.ToString() + " | " + x.Value)));
                // The user picks one of the distinct readings of the first date, and the returned
                // Guid indexes validDateFormats.
                Guid? dt = await exHandler.PromptForDateWithOptions(signalName, dateResults);
                return validDateFormats[dt.Value];
            }
            // Reached when no format was recorded, so dateResults is empty.
            Log.Error("Dataset doesn't has a time format which can be used for all files", "Dataset datetimes: ", enumerable);
            throw new Exception("Dataset doesn't has a time format which can be used for all files");
        }

        private static List<string> GetFilteredDateFormats(char sep)
        {
            // Without AsOrdered, the order of this parallel filter is not tied to the order of
            // DateTimeUtils.DateFormats, and that order decides which format is tried and recorded
            // first.
            return DateTimeUtils.DateFormats.AsParallel()
                                .Where(format => format.IndexOf(sep) > 0)
                                .ToList();
        }
    }
}
