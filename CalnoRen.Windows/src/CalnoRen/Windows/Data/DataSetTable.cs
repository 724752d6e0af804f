/*
 * Lays out a data set as a DataTable with one row per point index. It has a 1-based number column,
 * then a double value column for each array not marked hidden, named by the array's visible
 * position. Current and voltage arrays also get string range and status columns. The constructor
 * builds all columns first, then fills rows up to the longest visible array through AddRow, which
 * finds cells by the same position-based names. A handler on the set's last array appends a row
 * for each new index it reports.
 */
using System;
using System.Data;
using System.Linq;
using CalnoRen.Data;
using CalnoRen.Units;
using CalnoRen.Comm;

namespace CalnoRen.Windows.Data
{
    public class DataSetTable : DataTable
    {
        private int polarographicSign;
        private readonly CalnoRen.Data.DataSet dataSet;

        /// <summary>
        /// The empty table DataTable.Clone copies the schema into.
        /// </summary>
        private DataSetTable()
        {
        }

        public DataSetTable(CalnoRen.Data.DataSet dataSet, bool usePolarographicConvention = false) : base("DataSetTable")
        {
            this.dataSet = dataSet;

            this.DefaultView.AllowNew=false;

            // integer index
            DataColumn index=new DataColumn("n");
            index.DataType=typeof(int);
            Columns.Add(index);

            // Unlike CurveTable, the sign is not tied to a unit; AddRow applies it to current
            // readings only.
            polarographicSign=usePolarographicConvention? -1 : 1;
            // add to data table every data item
            int j=0;
            int rows=0;
            foreach(DataArray dataArray in dataSet) {
                // Hidden arrays skip the j++ below, so j counts visible arrays only, matching the
                // index AddRow uses.
                if(dataArray.Hidden) continue;
                // Value columns are named 0, 1, 2 and so on by visible position; the readable
                // label is the caption, made of description and unit.
                DataColumn dataArrayColumn=new DataColumn(j.ToString());
                index=dataArrayColumn;
                if(!this.Columns.Contains(index.ColumnName)) {
                    // column description
                    index.Caption=string.Format("{0} ({1})", dataArray.Description, dataArray.Unit);
                    index.DataType=typeof(double);
                    Columns.Add(index);
                    if(dataArray is DataArrayCurrents) {
                        index=new DataColumn(string.Format("Current range ({0})", j));
                        index.Caption=dataArray.Description+(dataArray.Description.ToLower().Contains("forward")?" CR":" CR");
                        index.DataType=typeof(string);
                        Columns.Add(index);
                        index=new DataColumn(string.Format("I status ({0})", j));
                        index.Caption=dataArray.Description+(dataArray.Description.ToLower().Contains("forward")?" RS":" RS");
                        index.DataType=typeof(string);
                        Columns.Add(index);
                        if(dataArray.Count>0) {
                            // Only the first reading is checked: a Time status column is added
                            // when it carries timing information, and AddRow then fills that
                            // column for every row of the array.
                            IDataValue first=dataArray.First();
                            if(first is CurrentReading) {
                                CurrentReading first_c=(CurrentReading)first;
                                // determine whether this reading has timing information
                                if(first_c.TimingStatus!=TimingStatus.Unknown) {
                                    index=new DataColumn(string.Format("Time status ({0})", j));
                                    index.Caption=dataArray.Description+(" TS");
                                    index.DataType=typeof(string);
                                    Columns.Add(index);
                                }
                            }
                        }
                    }
                    if(dataArray is DataArrayPotentials) {
                        index=new DataColumn(string.Format("Current range ({0})", j));
                        // For potentials, the range caption ends in CR when the description
                        // contains working, and in ER otherwise.
                        index.Caption=(dataArray.Description.ToLower().Contains("working")?
                                       dataArray.Description+(" CR"):
                                       dataArray.Description+(" ER"));
                        index.DataType=typeof(string);
                        Columns.Add(index);
                        index=new DataColumn(string.Format("I status ({0})", j));
                        index.Caption=(dataArray.Description.ToLower().Contains("working")?
                                       dataArray.Description+(" RS"):
                                       dataArray.Description+(" RS"));
                        index.DataType=typeof(string);
                        Columns.Add(index);
                        if(dataArray.Count>0) {
                            IDataValue first=dataArray.First();
                            if(first is VoltageReading) {
                                VoltageReading first_v=(VoltageReading)first;
                                // determine whether this reading has timing information
                                if(first_v.TimingStatus!=TimingStatus.Unknown) {
                                    index=new DataColumn(string.Format("Time status ({0})", j));
                                    index.Caption=dataArray.Description+(" TS");
                                    index.DataType=typeof(string);
                                    Columns.Add(index);
                                }
                            }
                        }
                    }
                }
                j++;
                // The row count is that of the longest visible array; arrays of 5 and 3 points
                // give 5 rows, with the shorter array's cells left DBNull in rows 4 and 5.
                if(dataArray.Count>rows)
                    rows=dataArray.Count;
            }
            // Last() is taken over the whole set, hidden arrays included. Each new index it
            // reports adds a row built from every visible array at that index.
            if(dataSet.Any()) {
                dataSet.Last().NewDataAdded+=delegate(object sender, ArrayDataAddedEventArgs e) {
                    for (int i = e.StartIndex; i < e.StartIndex + e.Count; i++) {
                        AddRow(i);
                    }
                };
            }
            // add all data item rows
            for(int row=0; row<rows; row++) {
                AddRow(row);
            }
        }

        public override DataTable Clone()
        {
            DataRow source;
			// The copy gets the rows through ImportRow but has no data set and no subscription, so
			// it stays as it was when cloned.
			DataTable ret=base.Clone();
			foreach(DataRow row in Rows) {
				ret.ImportRow(source=row);
			}
			return ret;
        }
        
        private void AddRow(int row)
        {
            DataArray dataArray;
            IDataValue value;
            int index=0;
            DataRow dataRow=NewRow();
            dataRow[0]=row+1;
            // index advances once per visible array, even when the array has no value for this
            // row, so it stays aligned with the column names the constructor built.
            foreach(DataArray dataArray1 in dataSet.Where(a => !a.Hidden)) {
                // Arrays not yet as long as row are skipped, leaving DBNull in their columns.
                if((dataArray=dataArray1).Count>0 && row<dataArray.Count) {
                    if((value=dataArray[row]) is CurrentReading) {
                        CurrentReading cr=(CurrentReading)value;
                        // Only current values get the polarographic sign; with it on, 2.0 is
                        // stored as -2.0.
                        dataRow[index.ToString()]=cr.Value*polarographicSign;
                        dataRow[string.Format("Current range ({0})", index)]=(cr).CurrentRange;
                        dataRow[string.Format("I status ({0})", index)]=(cr).ReadingStatus;
                        // The time status column exists only if the array's first reading had
                        // timing, so its presence is checked by name.
                        if(Columns.Contains(string.Format("Time status ({0})", index))) {
                            dataRow[string.Format("Time status ({0})", index)]=(cr).TimingStatus;
                        }
                    } else if(value is VoltageReading) {
                        VoltageReading vr=(VoltageReading)value;
                        dataRow[index.ToString()]=vr.Value;
                        // Voltage readings put their range in the column named Current range.
                        dataRow[string.Format("Current range ({0})", index)]=vr.Range;
                        dataRow[string.Format("I status ({0})", index)]=vr.ReadingStatus;
                        if(Columns.Contains(string.Format("Time status ({0})", index))) {
                            dataRow[string.Format("Time status ({0})", index)]=vr.TimingStatus;
                        }
                    } else {
                        dataRow[index.ToString()]=dataArray[row].Value;
                    }
                }
                index++;
            }
            Rows.Add(dataRow);
        }

        public string[] GetColumnNames()
        {
            // Captions default to the column name, so the number column yields n.
            string[] ret=new string[Columns.Count];
            for(int i=0; i<Columns.Count; i++)
                ret[i]=Columns[i].Caption;
            return ret;
        }

    }
}
