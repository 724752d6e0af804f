/*
 * Exposes a Measurement as a DataSet with one CurveTable per curve, built at construction and kept
 * in step through the measurement's CurvesAdded and CurveRemoved events.
 */
using System.Data;
using CalnoRen.Plottables;
using CalnoRen.Units;

namespace CalnoRen.Windows.Data
{
	/// <summary>Dataset with measurement</summary>
	public class MeasurementSet : DataSet
	{
		/// <summary>Measurement of this dataset</summary>
		public readonly Measurement Measurement;

		/// <summary>Create dataset with this measurement</summary>
		/// <param name="m">Measurement</param>
		public MeasurementSet(Measurement m)
		: base(m.ToString())
		{
			Measurement = m;
			Measurement.CurveRemoved += OnCurveRemoved;
			Measurement.CurvesAdded += OnCurvesAdded;
			foreach (Curve item in Measurement)
			{
				Tables.Add(new CurveTable(item, new Prefix(1, string.Empty)));
			}
		}

		private void OnCurveRemoved(object sender, Curve curve)
		{
			// The table is found by using the curve's Title as the table name;
			// DataTableCollection.Remove(string) throws ArgumentException when no table has that
			// name.
			Tables.Remove(curve.Title);
		}

		private void OnCurvesAdded(object sender, Curve[] curves)
		{
			foreach (var item in curves)
			{
				Tables.Add(new CurveTable(item, new Prefix(1, string.Empty)));
			}
		}
	}
}
