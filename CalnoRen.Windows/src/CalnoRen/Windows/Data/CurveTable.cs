/*
 * Shows a curve's points as a DataTable with a 1-based point number, the X value and the scaled Y
 * value. It keeps growing by adding a row for each point the curve later reports.
 */
using System;
using System.Data;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Units;
using CalnoRen.Comm;

namespace CalnoRen.Windows.Data
{
    public class CurveTable : DataTable
    {
        private Prefix prefix;
        private bool ascending;
        private int polarographicSign;

        /// <summary>
        /// The empty table DataTable.Clone copies the schema into.
        /// </summary>
        private CurveTable()
        {
        }

        public CurveTable(Curve c, Prefix prefix, bool usePolographicConvention = false) : base(c.Title)
        {
            DefaultView.AllowNew=false;
            this.prefix=prefix;
            int i;

            // Only the first column is named; the other two get the default names DataTable
            // assigns.
            DataColumn dc=new DataColumn("n");
            dc.DataType=typeof(Int32);
            Columns.Add(dc);

            dc=new DataColumn();
            dc.DataType=typeof(double);
            Columns.Add(dc);

            dc=new DataColumn();
            dc.DataType=typeof(double);
            Columns.Add(dc);

            // The sign is -1 only when the convention is requested and the Y unit is MicroAmpere;
            // for example, Y 2.5 with factor 1000 becomes -2500.
            polarographicSign=usePolographicConvention && c.YUnit is MicroAmpere?-1:1;
            for(i=0; i<c.NPoints; i++) {
                DataRow row=NewRow();
                row[0]=i+1;
                row[1]=c.GetXValue(i);
                row[2]=c.GetYValue(i)*prefix.Factor*polarographicSign;
                Rows.Add(row);
            }

            c.NewDataAdded+=new Curve.NewDataAddedEventHandler(this.OnNewDataAdded);
        }
        
        public override DataTable Clone()
        {
            DataRow source;
			DataTable ret=base.Clone();
			foreach(DataRow row in Rows) {
				// DataTable.Clone copies only the schema, so each row is imported to carry the
				// data over; the copy is not subscribed to the curve.
				ret.ImportRow(source=row);
			}
			return ret;
        }
        
        private void OnNewDataAdded(object sender, ArrayDataAddedEventArgs e)
        {
            Curve c=sender as Curve;
            // Covers indices StartIndex to StartIndex+Count-1; StartIndex 10 with Count 3 adds
            // rows numbered 11 to 13.
            for(int i=e.StartIndex; i<e.StartIndex+e.Count; i++) {
                DataRow row=NewRow();
                row[0]=i+1;
                row[1]=c.GetXValue(i);
                row[2]=c.GetYValue(i)*prefix.Factor*polarographicSign;
                Rows.Add(row);
            }
        }
    }
}
