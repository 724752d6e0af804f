/*
 * Shows a data set as one table, with one row per point index and one column per data array. The
 * constructor adds an integer Point column, then a Double column for each array, named by its
 * position. After each current array it also adds a ratio column and a difference column. It then
 * fills one row per existing point through AddRow. Later rows come from the last array's
 * NewDataAdded event, so that array alone drives appending. GetColumnNames returns the captions
 * for display.
 */
using System;
using System.Data;
using System.Linq;
using CalnoRen.Data;

namespace CalnoRen.Windows.Data
{
  public partial class DataSetTable : DataTable
  {
    private readonly CalnoRen.Data.DataSet dataSet;

    // The empty table DataTable.Clone copies the schema into.
    private DataSetTable()
    {
    }

    public DataSetTable(CalnoRen.Data.DataSet dataSet)
      : base("Data")
    {
      this.dataSet = dataSet;
      this.DefaultView.AllowNew = false;
      DataColumn column1 = new DataColumn("Point");
      column1.DataType = System.Type.GetType("System.Int32");
      this.Columns.Add(column1);
      int num = 0;
      // num advances for every array, so each column name matches the array's position in the data
      // set.
      foreach (DataArray dataArray in (System.Collections.Generic.IEnumerable<DataArray>) this.dataSet)
      {
        // Columns are named by array position so that AddRow can find them by index.
        DataColumn column2 = new DataColumn(num.ToString());
        if (!this.Columns.Contains(column2.ColumnName))
        {
          column2.Caption = string.Format("{0} ({1})", (object) dataArray.Description, (object) dataArray.Unit);
          column2.DataType = System.Type.GetType("System.Double");
          this.Columns.Add(column2);
          // Current arrays get two extra derived columns, a ratio and a difference.
          if (dataArray is DataArrayCurrents)
          {
            // For example, a current array at position 2 yields the columns "2", "I2_ratio" and
            // "I2_diff", in that order.
            DataColumn dataColumn1 = new DataColumn(string.Format("I{0}_ratio", (object) num));
            dataColumn1.Caption = dataArray.Description + " ratio";
            dataColumn1.DataType = System.Type.GetType("System.Double");
            this.Columns.Add(dataColumn1);
            DataColumn dataColumn2 = new DataColumn(string.Format("I{0}_diff", (object) num));
            dataColumn2.Caption = dataArray.Description + " difference";
            dataColumn2.DataType = System.Type.GetType("System.Double");
            this.Columns.Add(dataColumn2);
          }
        }
        ++num;
      }
      ((System.Collections.Generic.IEnumerable<DataArray>) this.dataSet).Last<DataArray>().NewDataAdded += new DataArray.NewDataAddedEventHandler(this.OnNewDataAdded);
      // Existing points are added after the handler is attached, one row for each index from 0 to
      // NPoints-1.
      for (int index = 0; index < this.dataSet.NPoints; ++index)
        this.AddRow(index);
    }

    private void OnNewDataAdded(object sender, ArrayDataAddedEventArgs e)
    {
      // Indices StartIndex through StartIndex+Count-1 each get one row, and a Count of zero adds
      // nothing.
      for (int index = e.StartIndex; index < e.StartIndex + e.Count; ++index)
      {
        this.AddRow(index);
      }
    }

    public string[] GetColumnNames()
    {
      // The array is sized to every column, including Point and the derived ratio and difference
      // columns.
      string[] strArray = new string[this.Columns.Count];
      for (int index = 0; index < this.Columns.Count; ++index)
      {
        // Captions, not names: this gives the description and unit text, or "Point" for the first
        // column.
        strArray[index] = this.Columns[index].Caption;
      }
      return strArray;
    }
  }
}
