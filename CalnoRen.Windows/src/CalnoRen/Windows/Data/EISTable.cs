/*
 * Presents impedance measurement results as a DataTable with one row per data point. Rows for
 * points already recorded are added during construction, and a new row is appended whenever the
 * data raises NewDataAdded. The constructor fixes the column layout once, from the scan type, the
 * method type and the flags. AddDataRow fills only the columns that layout created, so the flags
 * it checks must match those set in the constructor. Clone produces a copy meant for text output.
 */
using System;
using System.Data;
using CalnoRen.Plottables;

namespace CalnoRen.Windows.Data
{
    public class EISTable : DataTable
    {
        private readonly EISData eisData;
        /// <summary>
        /// These flags are fixed for the table's life; they decide which optional columns exist and
        /// are checked again for every row.
        /// </summary>
        private readonly bool isFixedFrequency;
        private readonly bool isPotentialScan;
        /// <summary>
        /// Holds the current range label for galvanostatic methods and the potential label
        /// otherwise; stays null unless the scan type is a potential scan.
        /// </summary>
        private readonly string scanValueColumn;
        /// <summary>
        /// Stays null unless the method requests phase margin, and AddDataRow relies on that to
        /// skip the column.
        /// </summary>
        private readonly string phaseMarginColumn;
        private bool includeDebugInfo;
        private bool isGalvanostatic;
        private readonly CalnoRen.Units.Hertz hertz = new CalnoRen.Units.Hertz();
        private readonly CalnoRen.Units.Ohm ohm = new CalnoRen.Units.Ohm();
        private readonly CalnoRen.Units.Phase phase = new CalnoRen.Units.Phase();

        private EISTable()
        {
        }

        public EISTable(EISData eis, CalnoRen.Techniques.ImpedimetricMethodBase eisMethod, bool includeDebugInfo)
            : base(eis.Title)
        {
            this.includeDebugInfo = includeDebugInfo;
            eisData = eis;
            // Each event appends one row for the given index, so points recorded after
            // construction keep the table up to date.
            eisData.NewDataAdded += ((object sender, EISData.NewDataEventArgs e) => AddDataRow(e.EISData, e.Index));
            // Rows come only from the data, so the default view does not accept rows entered by a
            // user.
            base.DefaultView.AllowNew = false;
            isFixedFrequency = eis.ScanType == CalnoRen.Techniques.Impedance.enumScanType.FIXED_FREQUENCY;
            isPotentialScan = eis.ScanType == CalnoRen.Techniques.Impedance.enumScanType.POTENTIAL_SCAN;
            // Decided by the runtime type of the method; a null method counts as not
            // galvanostatic.
            isGalvanostatic = (eisMethod is CalnoRen.Techniques.ImpedimetricGstatMethod);
            base.Columns.Add("#", typeof(int));
            // At most one of the two scan columns appears, since the scan type can equal only one
            // of the two values.
            if (isFixedFrequency)
            {
                base.Columns.Add("Frequency [Hz]", typeof(double));
            }
            if (isPotentialScan)
            {
                if (isGalvanostatic)
                {
                    // The header embeds the text of the method's applied current range between
                    // brackets.
                    this.scanValueColumn = "Current Range [" + ((CalnoRen.Techniques.ImpedimetricGstatMethod)eisMethod).AppliedCurrentRange.ToString() + "]";
                    base.Columns.Add(this.scanValueColumn, typeof(double));
                }
                else
                {
                    this.scanValueColumn = "Potential [V]";
                    base.Columns.Add(this.scanValueColumn, typeof(double));
                }
            }
            base.Columns.Add("Re(Z) [Ω]", typeof(double));
            base.Columns.Add("Im(Z) [Ω]", typeof(double));
            base.Columns.Add("|Z| [Ω]", typeof(double));
            base.Columns.Add("-Phi(Z) [°]", typeof(double));
            base.Columns.Add("Re(Y) [S]", typeof(double));
            base.Columns.Add("Im(Y) [S]", typeof(double));
            base.Columns.Add("CurrentRange", typeof(string));
            base.Columns.Add("Status", typeof(string));
            base.Columns.Add("Cs [F]", typeof(double));
            base.Columns.Add("Rs [Ω]", typeof(double));
            base.Columns.Add("Drift [V/s]", typeof(double));
            base.Columns.Add("Noise [A]", typeof(double));
            // Added only when a method is given and the bit with value 16 is set in its extra
            // value mask. The header combines the description and unit of the last phase margin
            // array in the data set.
            if (eisMethod != null && ((int)eisMethod.ExtraValueMsk & 16) == 16)
            {
                CalnoRen.Data.DataArray lastOfType = eis.EISDataSet.GetLastOfType(CalnoRen.Data.DataArrayType.PhaseMarging);
                CalnoRen.Units.Unit unit = lastOfType.Unit;
                this.phaseMarginColumn = string.Format("{0} [{1}]", lastOfType.Description, unit);
                base.Columns.Add(this.phaseMarginColumn);
            }
            // Debug columns go last, and both AddDataRow and Clone look them up by name.
            if (this.includeDebugInfo)
            {
                base.Columns.Add("DebugInfo_Estimate_I", typeof(int));
                base.Columns.Add("DebugInfo_Estimage_I2", typeof(int));
                base.Columns.Add("DebugInfo_ResultRange", typeof(int));
                base.Columns.Add("DebugInfo_Message", typeof(string));
            }
            // Copies every point already recorded, in index order.
            for (int i = 0; i < eis.NPoints; i++)
            {
                AddDataRow(eis, i);
            }
        }

        /// <summary>
        /// Returns a copy with the same schema and rows. Newlines in debug messages become
        /// semicolons so each row stays on one line, and '°' in column names becomes 'deg', so
        /// '-Phi(Z) [°]' is renamed '-Phi(Z) [deg]'.
        /// </summary>
        public override DataTable Clone()
        {
            DataTable eistable = base.Clone();
            foreach (object obj in this.Rows)
            {
                DataRow dataRow = (DataRow)obj;
                // IndexOf returns -1 when the table was built without debug info, and the
                // replacement is then skipped.
                int num = dataRow.Table.Columns.IndexOf("DebugInfo_Message");
                if (num > -1)
                {
                    dataRow[num] = ((string)dataRow.ItemArray[num]).Replace('\n', ';');
                }
                eistable.ImportRow(dataRow);
            }
            foreach (object obj2 in eistable.Columns)
            {
                DataColumn dataColumn = (DataColumn)obj2;
                dataColumn.ColumnName = dataColumn.ColumnName.Replace("°", "deg");
            }
            return eistable;
        }

        /// <summary>
        /// Builds one row for the point at index and appends it; the '#' column is index plus one,
        /// so point 0 is shown as 1.
        /// </summary>
        private void AddDataRow(EISData data, int index)
        {
            DataRow dataRow = this.NewRow();
            dataRow["#"] = (object)(index + 1);
            if (isFixedFrequency)
            {
                dataRow["Frequency [Hz]"] = (object)data.GetDataValue(EISData.EISValueType.Frequency, index);
            }
            if (isPotentialScan)
            {
                // Reads the current range for galvanostatic methods and the potential otherwise,
                // matching the header chosen in the constructor.
                dataRow[this.scanValueColumn] = (object)data.GetDataValue((isGalvanostatic ? EISData.EISValueType.CurrentRange : EISData.EISValueType.Potential), index);
            }
            dataRow["Re(Z) [Ω]"] = (object)data.GetDataValue(EISData.EISValueType.Z_REAL, index);
            dataRow["Im(Z) [Ω]"] = (object)data.GetDataValue(EISData.EISValueType.Z_IMAG, index);
            dataRow["|Z| [Ω]"] = (object)data.GetDataValue(EISData.EISValueType.Z_ABSOLUTE, index);
            dataRow["-Phi(Z) [°]"] = (object)data.GetDataValue(EISData.EISValueType.Z_PHASE, index);
            dataRow["Re(Y) [S]"] = (object)data.GetDataValue(EISData.EISValueType.Y_REAL, index);
            dataRow["Im(Y) [S]"] = (object)data.GetDataValue(EISData.EISValueType.Y_IMAG, index);
            dataRow["CurrentRange"] = (object)data.GetCurrentRange(index);
            // Status comes from the reading at the same index in the last current array of the
            // data set, so that array must hold at least index + 1 readings.
            CalnoRen.Data.CurrentReading currentReading = (CalnoRen.Data.CurrentReading)data.EISDataSet.GetLastOfType(CalnoRen.Data.DataArrayType.Current)[index];
            dataRow["Status"] = (object)currentReading.ReadingStatus.ToString();
            dataRow["Cs [F]"] = (object)data.GetDataValue(EISData.EISValueType.SERIES_CAPACITOR, index);
            dataRow["Rs [Ω]"] = (object)data.GetDataValue(EISData.EISValueType.SERIES_RESISTOR, index);
            // A NaN drift or noise value leaves the cell as DBNull instead of storing NaN.
            if (!double.IsNaN(data.GetDataValue(EISData.EISValueType.STABILITY_DCDRIFT, index)))
            {
                dataRow["Drift [V/s]"] = (object)data.GetDataValue(EISData.EISValueType.STABILITY_DCDRIFT, index);
            }
            if (!double.IsNaN(data.GetDataValue(EISData.EISValueType.STABILITY_NOISE, index)))
            {
                dataRow["Noise [A]"] = (object)data.GetDataValue(EISData.EISValueType.STABILITY_NOISE, index);
            }
            // Filled only if the constructor created the phase margin column.
            if (!string.IsNullOrEmpty(this.phaseMarginColumn) && base.Columns.Contains(this.phaseMarginColumn))
            {
                dataRow[this.phaseMarginColumn] = (object)data.GetDataValue(EISData.EISValueType.PM, index);
            }
            if (includeDebugInfo)
            {
                dataRow["DebugInfo_Estimate_I"] = (object)data.GetDebugValue(EISData.DebugValueType.EstimateI, index).Value;
                dataRow["DebugInfo_Estimage_I2"] = (object)data.GetDebugValue(EISData.DebugValueType.EstimateI2, index).Value;
                dataRow["DebugInfo_ResultRange"] = (object)data.GetDebugValue(EISData.DebugValueType.ResultRange, index).Value;
                dataRow["DebugInfo_Message"] = (object)data.GetDebugValue(EISData.DebugValueType.Message, index).Text;
            }
            // Adding the row raises the table's change events, so bound views update as each point
            // arrives.
            this.Rows.Add(dataRow);
        }
    }
}
