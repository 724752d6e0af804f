/*
 * Presents a Curve as a DataTable for display, one row per point. Each row holds a "#n" label, the
 * formatted X value and the Y value scaled by a unit prefix. The table keeps in step with the
 * curve by appending rows whenever the curve reports new data.
 */
using System;
using System.Data;
using System.Linq;
using CalnoRen;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Methods;
using CalnoRen.Plottables;
using CalnoRen.Units;

namespace CalnoRen.Windows.Data
{
  public class CurveTable : DataTable
  {
    private Prefix prefix;

    // The empty table DataTable.Clone copies the schema into.
    private CurveTable()
    {
    }

    public CurveTable(Curve curve, Prefix prefix)
      : base(((CalnoRen.Plottables.Plottable) curve).Title)
    {
      // Stops bound views from offering a blank new row.
      this.DefaultView.AllowNew = false;
      this.prefix = prefix;
      DataColumn column1 = new DataColumn("Point");
      // The column is typed String, so the rows store the text "#n" as it is.
      column1.DataType = System.Type.GetType("System.String");
      this.Columns.Add(column1);
      DataColumn column2 = new DataColumn();
      column2.DataType = System.Type.GetType("System.Double");
      this.Columns.Add(column2);
      DataColumn column3 = new DataColumn();
      column3.DataType = System.Type.GetType("System.Double");
      this.Columns.Add(column3);
      for (int i = 0; i < curve.NPoints; ++i)
      {
        DataRow row = this.NewRow();
        row[0] = (object) string.Format("#{0}", (object) (i + 1));
        row[1] = (object) curve.GetFormattedXValue(i);
        // The Double column converts this text back to a number, so Y is stored rounded to four
        // significant digits. With Factor 1000 and Y 0.0012346, the text "1.235E+00" becomes
        // 1.235.
        row[2] = (object) ((curve.GetYValue(i) * prefix.Factor).ToString("0.000E+00"));
        this.Rows.Add(row);
      }
      // Points added later arrive through OnNewDataAdded.
      curve.NewDataAdded += new Curve.NewDataAddedEventHandler(this.OnNewDataAdded);
    }

    private void OnNewDataAdded(object sender, ArrayDataAddedEventArgs e)
    {
      Curve c = sender as Curve;
      int startIndex = e.StartIndex;
      // Appends rows for indices StartIndex to StartIndex + Count - 1, numbered from one; e.g.
      // StartIndex 10 and Count 3 add "#11" to "#13".
      while (startIndex < e.StartIndex + e.Count)
      {
        DataRow row = this.NewRow();
        row[0] = (object) string.Format("#{0}", (object) (startIndex + 1));
        row[1] = (object) c.GetFormattedXValue(startIndex);
        row[2] = (object) ((c.GetYValue(startIndex) * this.prefix.Factor).ToString("0.000E+00"));
        this.Rows.Add(row);
        ++startIndex;
      }
    }
  }
}
