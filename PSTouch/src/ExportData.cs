/*
 * Lets the user choose which EIS columns go into CSV exports and writes session data to a CSV
 * file. The column dialog keeps its choice as a flags value in
 * AppSession.Settings.EISCSVOutputColumns, and SaveEISData reads that same setting back when it
 * exports. The export gathers every curve and EIS item marked SaveToSession. It writes the curves
 * first and then the EIS data into the same file, appending only when curves were written. Export
 * failures show a short toast and are not passed back to the caller.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using CalnoRen;
using CalnoRen.DataFiles;
using CalnoRen.Plottables;

namespace com.calnoren.pstouch
{
    /// <summary>
    /// Class to export select EIS columns in CSV file
    /// </summary>
    class EISExportColumns
    {
        /// <summary>
        /// The host activity acts as the dialog builder's context and provides the layout inflater,
        /// and it is where export failure toasts are shown.
        /// </summary>
        private Activity activity;
        public EISExportColumns(Activity activity)
        {
            this.activity = activity;
        }

        #region Select EIS CSV Export Columns

        /// <summary>
        /// Toggles select export columns for CSV files of EIS data
        /// </summary>
        public void showDialogEISExportColumns()
        {
            // The dialog is created before the Click handlers are attached, so both lambdas can
            // capture it and dismiss it.
            var dialogEISExportColumns = new AlertDialog.Builder(activity).Create();
            dialogEISExportColumns.SetTitle("Select columns for exporting EIS data");
            // The stored int is cast back to the flags enum, and each checkbox starts checked only
            // when its bit is set. For example, a stored value holding only the ReZ and Phase bits
            // shows just those two boxes checked.
            var columns = (CSVDataFile.EnumEISDataColumns)AppSession.Settings.EISCSVOutputColumns;
            View customEISExportColumnsView = activity.LayoutInflater.Inflate(Resource.Layout.CustomizeEISCsvExportColumns, null);
            customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ExportTime).Checked = columns.HasFlag(CSVDataFile.EnumEISDataColumns.SecondsSince1970);
            customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ImCp).Checked = columns.HasFlag(CSVDataFile.EnumEISDataColumns.ImCp);
            customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ReCp).Checked = columns.HasFlag(CSVDataFile.EnumEISDataColumns.ReCp);
            customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ImCs).Checked = columns.HasFlag(CSVDataFile.EnumEISDataColumns.ImCs);
            customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ReCs).Checked = columns.HasFlag(CSVDataFile.EnumEISDataColumns.ReCs);
            customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ImZ).Checked = columns.HasFlag(CSVDataFile.EnumEISDataColumns.ImZ);
            customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ReZ).Checked = columns.HasFlag(CSVDataFile.EnumEISDataColumns.ReZ);
            customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_AbsZ).Checked = columns.HasFlag(CSVDataFile.EnumEISDataColumns.AbsZ);
            customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_Phase).Checked = columns.HasFlag(CSVDataFile.EnumEISDataColumns.Phase);
            customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_Y).Checked = columns.HasFlag(CSVDataFile.EnumEISDataColumns.Y);
            customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ReY).Checked = columns.HasFlag(CSVDataFile.EnumEISDataColumns.ReY);
            customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ImZA).Checked = columns.HasFlag(CSVDataFile.EnumEISDataColumns.ImZA);
            customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ReZA).Checked = columns.HasFlag(CSVDataFile.EnumEISDataColumns.ReZA);
            customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_Mean).Checked = columns.HasFlag(CSVDataFile.EnumEISDataColumns.Mean);
            customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ThresholdCode).Checked = columns.HasFlag(CSVDataFile.EnumEISDataColumns.ThresholdCode);
            // On Done the mask is rebuilt from None rather than edited, so unchecking a box clears
            // its bit. The order of the OR steps does not change the result, and with nothing
            // checked the mask stays None.
            customEISExportColumnsView.FindViewById<Button>(Resource.Id.btn_done).Click += (senderObj, args) =>
            {
                columns = CSVDataFile.EnumEISDataColumns.None;
                if (customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ExportTime).Checked)
                {
                    columns |= CSVDataFile.EnumEISDataColumns.SecondsSince1970;
                }
                if (customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ThresholdCode).Checked)
                {
                    columns |= CSVDataFile.EnumEISDataColumns.ThresholdCode;
                }
                if (customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ImCp).Checked) { columns |= CSVDataFile.EnumEISDataColumns.ImCp; }
                if (customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ReCp).Checked) { columns |= CSVDataFile.EnumEISDataColumns.ReCp; }
                if (customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ImCs).Checked) { columns |= CSVDataFile.EnumEISDataColumns.ImCs; }
                if (customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ReCs).Checked) { columns |= CSVDataFile.EnumEISDataColumns.ReCs; }
                if (customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ImZ).Checked) { columns |= CSVDataFile.EnumEISDataColumns.ImZ; }
                if (customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ReZ).Checked) { columns |= CSVDataFile.EnumEISDataColumns.ReZ; }
                if (customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_AbsZ).Checked) { columns |= CSVDataFile.EnumEISDataColumns.AbsZ; }
                if (customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_Phase).Checked) { columns |= CSVDataFile.EnumEISDataColumns.Phase; }
                if (customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_Y).Checked) { columns |= CSVDataFile.EnumEISDataColumns.Y; }
                if (customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ReY).Checked) { columns |= CSVDataFile.EnumEISDataColumns.ReY; }
                if (customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ImZA).Checked) { columns |= CSVDataFile.EnumEISDataColumns.ImZA; }
                if (customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_ReZA).Checked) { columns |= CSVDataFile.EnumEISDataColumns.ReZA; }
                if (customEISExportColumnsView.FindViewById<CheckBox>(Resource.Id.cbx_Mean).Checked) { columns |= CSVDataFile.EnumEISDataColumns.Mean; }
                // The choice goes both to the static CSVDataFile.ColumnsForEIS and to the
                // persisted setting, and SaveEISData later reads the setting.
                CSVDataFile.ColumnsForEIS = columns;
                AppSession.Settings.EISCSVOutputColumns = (int)columns;
                dialogEISExportColumns.Dismiss();
            };
            // Cancel closes the dialog without writing anything, so both stored values keep
            // whatever they held before it opened.
            customEISExportColumnsView.FindViewById<Button>(Resource.Id.btn_cancel).Click += (senderObj, args) =>
            {
                dialogEISExportColumns.Dismiss();
            };
            // The inflated view is attached before Show so the dialog appears with the checkboxes
            // already set from the stored mask.
            dialogEISExportColumns.SetView(customEISExportColumnsView);
            dialogEISExportColumns.Show();
        }
        #endregion
    }

    /// <summary>
    /// Class to export data in CSV file
    /// </summary>
    class ExportDataCSV
    {
        private Activity activity;
        public ExportDataCSV(Activity activity)
        {
            this.activity = activity;
        }

        #region Export data to CSV

        /// <summary>
        /// Exports Curve and EIS data to a single CSV file
        /// </summary>
        /// <param name="filepath"></param>
        public void ExportDataToCSVFile(string filepath)
        {
            // Only keys flagged SaveToSession are exported, so items the user left out of the
            // session never reach the file.
            List<Curve> curves = new List<Curve>();
            List<EISData> eisdatas = new List<EISData>();
            foreach (var curve in AppSession.SessionManager.CurveCollection.Keys)
            {
                if (curve.SaveToSession)
                {
                    curves.Add(curve);
                }
            }
            foreach (var eis in AppSession.SessionManager.EISDataCollection.Keys)
            {
                if (eis.SaveToSession)
                {
                    eisdatas.Add(eis);
                }
            }

            // Curves always start the file with append false, and EIS data is appended only if
            // curves were written first. For example, 2 curves and 1 EIS set give curves with
            // false, then EIS with true. With 0 curves the EIS data is written with false, and if
            // both lists are empty nothing is written at all.
            bool append = false;

            if (curves.Count > 0)
            {
                append = true;
                SaveCurves(filepath, AppSession.SessionManager.MethodForEditor.Notes, curves, false);
            }
            // The EIS save runs even if the curve save failed, because SaveCurves handles its own
            // exception and this method cannot see the failure.
            if (eisdatas.Count > 0)
            {
                SaveEISData(filepath, AppSession.SessionManager.MethodForEditor.Notes, eisdatas, append);
            }
        }
        /// <summary>
        /// Saves a list of Curves to a single CSV file
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="notes"></param>
        /// <param name="curves"></param>
        /// <param name="append"></param>
        private void SaveCurves(string filename, string notes, List<Curve> curves, bool append)
        {
            // Any exception, whether from looking up a measurement or from the save helper, ends
            // in a toast, so callers cannot tell that the export failed.
            try
            {
                // Each curve is paired with its own measurement so the helper can write
                // measurement details next to that curve's data.
                var MeasurementForCurve = new Dictionary<Curve, Measurement>();
                foreach (var curve in curves)
                {
                    MeasurementForCurve.Add(curve, AppSession.SessionManager.GetMeasurementForCurve(curve));
                }
                CalnoRen.CalbeNia.LoadSaveHelperFunctions.SaveCurvesCSV(filename, MeasurementForCurve, append);
            }
            catch (Exception)
            {
                Toast.MakeText(activity, "Failed to export data to CSV file.", ToastLength.Short).Show();
            }
        }
        /// <summary>
        /// Saves a list of eisdatas to a single CSV file
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="notes"></param>
        /// <param name="eisDatas"></param>
        /// <param name="append"></param>
        private void SaveEISData(string filename, string notes, List<EISData> eisDatas, bool append)
        {
            try
            {
                // The column mask comes from the persisted setting chosen in the dialog above, so
                // the exported EIS columns follow the user's last confirmed selection.
                var columns = (CalnoRen.DataFiles.CSVDataFile.EnumEISDataColumns)AppSession.Settings.EISCSVOutputColumns;
                // EIS items are grouped by their measurement, keeping their input order within
                // each group. For example, e1 and e2 from M1 and e3 from M2 become M1 → [e1, e2]
                // and M2 → [e3].
                var MeasurementForEISData = new Dictionary<Measurement, List<EISData>>();
                foreach (var eis in eisDatas)
                {
                    var measurement = AppSession.SessionManager.GetMeasurementForEISData(eis);
                    if (!MeasurementForEISData.ContainsKey(measurement))
                    {
                        MeasurementForEISData.Add(measurement, new List<EISData>() { eis });
                    }
                    else
                    {
                        MeasurementForEISData[measurement].Add(eis);
                    }
                }
                // The append flag from ExportDataToCSVFile decides whether this output follows the
                // curves already written to the same file.
                CalnoRen.CalbeNia.LoadSaveHelperFunctions.SaveEISDataCSV(filename, MeasurementForEISData, columns, append);
            }
            catch (Exception)
            {
                // The same message is used for curve and EIS failures, so the toast does not say
                // which part of the export went wrong.
                Toast.MakeText(activity, "Failed to export data to CSV file.", ToastLength.Short).Show();
            }
        }

        #endregion
    }
}
