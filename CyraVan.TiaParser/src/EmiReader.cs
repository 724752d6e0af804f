/*
 * Pulls the XML metadata block that sits between <ObjectInfo> and </ObjectInfo> inside a binary
 * file and turns a few of its values into an EmiModel. ReadFile drives the whole path:
 * GetMetadataText scans the raw bytes for the block, WrapInRootAndFixXml gives it a single root so
 * XmlDocument can load it, then GetTagValue and FromStringToDate pull out the mode, acquisition
 * time and three timing values. Nothing is kept between calls except the logger and a shared
 * static regex, and any failure is logged and rethrown with an "Emi reader - " prefix.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Nexus.Core.Shared;
using CyraVan.TiaParser.Models;
using CyraVan.TiaParser.Models.Emi;
using Serilog;
using Generic = CyraVan.TiaParser.Models.Emi;

namespace CyraVan.TiaParser;

internal class EmiReader : IDisposable
{
    private readonly ILogger _log;

    public EmiReader(ILogger log)
    {
        _log = log;
    }

    /// <summary>
    /// An absent tag leaves its result at a default instead of throwing: null for the three times,
    /// default(DateTime) for the acquire date and Undefinited for the mode. A number or date that
    /// is present but malformed does throw. If the file holds no &lt;ObjectInfo&gt; block, the XML
    /// is just "&lt;Root&gt;&lt;/Root&gt;", so every field takes its default.
    /// </summary>
    internal EmiModel ReadFile(string filePath)
    {
        try
        {
            string metadataText = GetMetadataText(filePath);
            metadataText = WrapInRootAndFixXml(metadataText);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(metadataText);

            // Mode
            FileType fileType = FileType.Undefinited;

            // Every Data element whose Label is exactly "Mode" is checked, and a later match
            // overwrites an earlier one. TEM is tested first; a value like " STEM" trims to
            // "STEM", fails the TEM test and lands on STEM. A Mode value that starts with neither
            // keeps the previous result.
            foreach (XmlNode dataNode in xmlDoc.SelectNodes("//Data"))
            {
                XmlNode labelNode = dataNode.SelectSingleNode("Label");
                if (labelNode != null && labelNode.InnerText == "Mode")
                {
                    XmlNode valueNode = dataNode.SelectSingleNode("Value");
                    if (valueNode != null)
                    {
                        if (valueNode.InnerText.Trim().StartsWith("TEM")) fileType = FileType.TEM;
                        else if (valueNode.InnerText.Trim().StartsWith("STEM")) fileType = FileType.STEM;
                    }
                }
            }

            // Date time
            string acquireDateValue = GetTagValue(xmlDoc, "AcquireDate");
            DateTime dateTime = default(DateTime);
            // A missing AcquireDate is allowed and keeps default(DateTime), but text that matches
            // none of the accepted formats stops the read with an exception.
            if (acquireDateValue != null)
            {
                DateTime? tempTimeParse = FromStringToDate(acquireDateValue);
                if (tempTimeParse != null)
                {
                    dateTime = (DateTime)tempTimeParse;
                }
                else
                    throw new Exception($"Unknown date time format for provided time - \"{acquireDateValue}\"");
            }

            // Dwell time path
            string dwellTimeStringValue = GetTagValue(xmlDoc, "DwellTimePath");
            double? dwellTimeValue = null;
            if (dwellTimeStringValue != null)
            {
                // The invariant culture makes "0.5" parse as one half whatever the machine's
                // locale is; text that is not a number throws FormatException, which the catch
                // below wraps.
                dwellTimeValue = Double.Parse(dwellTimeStringValue.Trim(), CultureInfo.InvariantCulture);
            }

            // Integration time
            string integrationTimeStringValue = GetTagValue(xmlDoc, "IntegrationTime");
            double? integrationTimeValue = null;
            if (integrationTimeStringValue != null)
            {
                integrationTimeValue = Double.Parse(integrationTimeStringValue.Trim(), CultureInfo.InvariantCulture);
            }

            // Frame time
            string frameTimeStringValue = GetTagValue(xmlDoc, "FrameTime");
            double? frameTimeValue = null;
            if (frameTimeStringValue != null)
            {
                frameTimeValue = Double.Parse(frameTimeStringValue.Trim(), CultureInfo.InvariantCulture);
            }

            return new EmiModel()
            {
                AcquireDateTime = dateTime,
                DwellTimePathSeconds = dwellTimeValue,
                IntegrationTimeSeconds = integrationTimeValue,
                FrameTimeSeconds = frameTimeValue,
                FileType = fileType
            };
        }
        catch (Exception e)
        {
            // The inner exception keeps the original error and its stack, while the message
            // repeats its text after the prefix.
            string message = $"Emi reader - {e.Message}";
            _log.Error(message, e);
            throw new Exception(message, e);
        }
    }

    /// <summary>
    /// The XPath "//name" matches at any depth, and SelectSingleNode takes the first hit in
    /// document order; InnerText joins the text of all its descendants. Returns null only when no
    /// element has that name, so an empty element yields "".
    /// </summary>
    private string GetTagValue(XmlDocument xmlDoc, string tagName)
    {
        var xmlNode = xmlDoc.SelectSingleNode($"//{tagName}");
        if (xmlNode != null)
        {
            return xmlNode.InnerText;
        }
        else return null;
    }

    /// <summary>
    /// Reads the file in 4096-byte chunks, decodes each one as UTF-8 and searches the previous
    /// chunk joined to the current one, so a marker cut in two by a chunk boundary is still found:
    /// "&lt;Obje" ending one chunk and "ctInfo&gt;" starting the next match in the joined text.
    /// Returns "" when no start marker is found.
    /// </summary>
    private string GetMetadataText(string filePath)
    {
        string metadata = "";
        string start = "<ObjectInfo>";
        string end = "</ObjectInfo>";

        byte[] buffer = new byte[4096]; // Размер буфера можно изменить в зависимости от задачи
        StringBuilder contentBuilder = new StringBuilder();
        bool isCapturing = false;
        string previousRead = string.Empty;

        using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        using (BinaryReader reader = new BinaryReader(stream))
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                int bytesRead = reader.Read(buffer, 0, buffer.Length);
                if (bytesRead == 0) break;

                string currentRead = Encoding.UTF8.GetString(buffer, 0, bytesRead);

                if (!isCapturing)
                {
                    int startIndex = (previousRead + currentRead).IndexOf(start);
                    if (startIndex != -1)
                    {
                        isCapturing = true;
                        contentBuilder = new StringBuilder();
                        // The match may begin inside the previous chunk, so the captured text is
                        // taken from the joined string, not from currentRead alone.
                        string currentSubstring = (previousRead + currentRead).Substring(startIndex);
                        contentBuilder.Append(currentSubstring);

                        // A block that opens and closes within the same joined text is finished
                        // here, without waiting for another chunk.
                        int endInStartIndex = currentSubstring.IndexOf(end);
                        if (endInStartIndex != -1)
                        {
                            metadata = currentSubstring.Substring(0, endInStartIndex + end.Length);
                            isCapturing = false;
                        }

                        previousRead = currentRead;
                        continue;
                    }
                }

                if (isCapturing)
                {
                    // Only the part of the joined text that lies past previousRead is appended,
                    // because previousRead was already added to the builder on the earlier pass.
                    int endIndex = (previousRead + currentRead).IndexOf(end);
                    if (endIndex != -1)
                    {
                        string substrings = (previousRead + currentRead).Substring(0, endIndex + end.Length);
                        string partFromPrevious = substrings.Substring(previousRead.Length);
                        contentBuilder.Append(partFromPrevious);
                        metadata = contentBuilder.ToString();
                        
                        isCapturing = false;
                    }
                    else
                    {
                        contentBuilder.Append(currentRead);
                    }
                }

                // Kept for the next pass so that markers straddling the boundary can be found.
                previousRead = currentRead;
            }
        }

        return metadata;
    }

    /// <summary>
    /// The captured block can hold more than one top-level element, and XmlDocument.LoadXml needs
    /// exactly one root, so it is wrapped in &lt;Root&gt;.
    /// </summary>
    private string WrapInRootAndFixXml(string input)
    {
        return $"<Root>{input}</Root>";
    }

    /// <summary>
    /// Runs of whitespace are collapsed to one space before matching, so two spaces between the
    /// date and time parts still match a format with one. Accepted patterns come from
    /// DateTimeUtils.DateFormats. If the text carries an offset, AdjustToUniversal converts the
    /// time to UTC, and SpecifyKind marks the result as Utc. Returns null instead of throwing when
    /// nothing matches.
    /// </summary>
    private DateTime? FromStringToDate(string dateTime)
    {
        //[FR] 2024-07-18 13:58:30 Etc/UTC
        if (DateTime.TryParseExact(_multiSpaceRegex.Replace(dateTime, " "),
                                   DateTimeUtils.DateFormats,
                                   CultureInfo.InvariantCulture,
                                   DateTimeStyles.AdjustToUniversal,
                                   out var eocDate))
        {
            return DateTime.SpecifyKind(eocDate, DateTimeKind.Utc);
        }

        return null;
    }

    /// <summary>
    /// Nothing to release: the file stream is opened and closed inside GetMetadataText.
    /// </summary>
    public void Dispose()
    {

    }

    /// <summary>
    /// Static and compiled, so all instances share one regex.
    /// </summary>
    private static readonly Regex _multiSpaceRegex = new(@"\s+", RegexOptions.Compiled);
}
