/*
 * Posts a small form with a version number and device type to the update server. It returns a
 * reader over the response body, which the caller reads and disposes.
 */
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using CalnoRen;
using CalnoRen.Comm;

namespace CalnoRen.Windows.Comm
{
  public class WebFirmware : CalnoRen.Comm.Firmware
  {
    private static StreamReader QueryFirmwareInfo(double v, enumDeviceType DeviceType)
    {
      HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create("https://updates.example/current/pstrace5.7/febcheck.php");
      httpWebRequest.Method = "POST";
      httpWebRequest.ContentType = "application/x-www-form-urlencoded";
      // The version is formatted with the invariant culture, so a point decimal separator is used
      // in the form body.
      string s = string.Format(CultureInfo.InvariantCulture, "v={0}&p={1}", (object) v, (object) (int) DeviceType);
      // The form is ASCII encoded, and p carries the numeric value of DeviceType; ContentLength
      // must be set before the body is written.
      byte[] bytes = ASCIIEncoding.ASCII.GetBytes(s);
      httpWebRequest.ContentLength = (long) bytes.Length;
      Stream requestStream = httpWebRequest.GetRequestStream();
      requestStream.Write(bytes, 0, bytes.Length);
      requestStream.Close();
      return new StreamReader(((HttpWebResponse) httpWebRequest.GetResponse()).GetResponseStream());
    }
  }
}
