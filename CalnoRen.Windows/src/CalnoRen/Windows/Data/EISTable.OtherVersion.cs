using System;
using System.Data;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Units;

namespace CalnoRen.Windows.Data
{
	/// <summary>
	/// Table with EIS data, rows are datapoints.
	/// </summary>
	public class EISTable : DataTable
	{
		private readonly EISData eisData;
		private readonly Hertz hertz = new Hertz();
		private readonly Ohm ohm = new Ohm();
		private readonly Phase phase = new Phase();
		private readonly bool isConstFrequency;
		private readonly bool isConstPhase;
		private bool showDebugInfo;

		/// <summary>EIS table with or without debug information</summary>
		/// <param name="eis">EIS data</param>
		/// <param name="includeDebugInfo">Include debug information</param>
		public EISTable(EISData eis, bool includeDebugInfo)
		: base(eis.Title)
		{
			showDebugInfo = includeDebugInfo;
#if DEBUG
						showDebugInfo = true;
#endif
			eisData = eis;
			eisData.NewDataAdded += OnNewDataAdded;
			DefaultView.AllowNew = false;
			isConstFrequency = eis.ScanType == ImpedimetricMethod.enumScanType.tfsConstFreq;
			isConstPhase = eis.ScanType == ImpedimetricMethod.enumScanType.tfsConstPhase;

			Columns.Add("N", typeof(int));
			if (isConstFrequency)
			{
				Columns.Add(PSTrn.Default_EIS_Table_Col_2, Type.GetType(PSTrn.Default_EIS_Table_Col_3));
			}
			if (isConstPhase)
			{
				Columns.Add(PSTrn.Default_EIS_Table_Col_4, Type.GetType(PSTrn.Default_EIS_Table_Col_3));
			}
			Columns.Add("f", Type.GetType(PSTrn.Default_EIS_Table_Col_3));
			Columns.Add("Z'", Type.GetType(PSTrn.Default_EIS_Table_Col_3));
			Columns.Add("Z''", Type.GetType(PSTrn.Default_EIS_Table_Col_3));
			Columns.Add("Z", Type.GetType(PSTrn.Default_EIS_Table_Col_3));
			Columns.Add("Phase", Type.GetType(PSTrn.Default_EIS_Table_Col_3));
			Columns.Add("DC potential", Type.GetType(PSTrn.Default_EIS_Table_Col_3));
			Columns.Add("Current range", Type.GetType(PSTrn.Default_EIS_Table_Col_3));
			Columns.Add("Status", Type.GetType(PSTrn.Default_EIS_Table_Col_3));
			if (showDebugInfo)
			{
				Columns.Add("Debug info 1", Type.GetType(PSTrn.Default_EIS_Table_Col_3));
				Columns.Add("Debug info 2", Type.GetType(PSTrn.Default_EIS_Table_Col_3));
				Columns.Add("Debug info 3", Type.GetType(PSTrn.Default_EIS_Table_Col_3));
				Columns.Add("Debug info 4", Type.GetType(PSTrn.Default_EIS_Table_Col_3));
			}

			for (var i = 0; i < eis.NPoints; i++)
			{
				AddRow(eis, i);
			}
		}

		private void OnNewDataAdded(object sender, EISData.NewDataEventArgs e)
		{
			AddRow(e.EISData, e.Index);
		}

		private void AddRow(EISData data, int index)
		{
			CurrentReading currentReading;
			var dataRow = NewRow();
			dataRow["N"] = string.Format("{0:d}", (index + 1));
			if (isConstFrequency)
			{
				dataRow[PSTrn.Default_EIS_Table_Col_2] = string.Format("{0:N3}", data.GetDataValue(EISData.EISValueType.phaseRad, index));
			}
			if (isConstPhase)
			{
				dataRow[PSTrn.Default_EIS_Table_Col_4] = string.Format("{0:N1}", data.GetDataValue(EISData.EISValueType.frequencyLog, index));
			}
			dataRow["f"] = hertz.FormatNoPrefix(data.GetDataValue(EISData.EISValueType.frequency, index));
			dataRow["Z'"] = ohm.Format(data.GetDataValue(EISData.EISValueType.Z_Re, index));
			dataRow["Z''"] = ohm.Format(data.GetDataValue(EISData.EISValueType.Z_Im, index));
			dataRow["Z"] = ohm.Format(data.GetDataValue(EISData.EISValueType.Z, index));
			dataRow["Phase"] = phase.Format(data.GetDataValue(EISData.EISValueType.phasePos, index));
			dataRow["DC potential"] = string.Format("{0:N4}", data.GetDataValue(EISData.EISValueType.dcBias, index));
			dataRow["Current range"] = data.GetCurrentRange(index);
			currentReading = data.EISDataSet.GetLastCurrentDataArray().GetValue(index);
			dataRow["Status"] = currentReading.ReadingStatus.ToString();
			if (showDebugInfo)
			{
				dataRow["Debug info 1"] = data.GetDebugValue(EISData.DebugValueType.Index, index).Value;
				dataRow["Debug info 2"] = data.GetDebugValue(EISData.DebugValueType.z_tw_count, index).Value;
				dataRow["Debug info 3"] = data.GetDebugValue(EISData.DebugValueType.sgn_count, index).Value;
				dataRow["Debug info 4"] = data.GetDebugValue(EISData.DebugValueType.additionalinfo, index).Text;
			}
			Rows.Add(dataRow);
		}
	}
}
