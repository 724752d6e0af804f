/*
 * Mirrors a measurement as a DataSet with one CurveTable per curve. Tables are added when curves
 * are added, and the table named after a removed curve's title is removed.
 */
using System.Data;
using CalnoRen.Plottables;

namespace CalnoRen.Windows.Data
{
	public class MeasurementSet : DataSet
	{
		public readonly CalnoRen.Measurement Measurement;

		public MeasurementSet(CalnoRen.Measurement m)
			: base(m.ToString())
		{
			this.Measurement = m;
			this.Measurement.CurveRemoved += this.OnCurveRemoved;
			this.Measurement.CurvesAdded += this.OnCurvesAdded;
			foreach (Curve curve in this.Measurement)
			{
				// Each table uses a unit prefix with factor 1.0 and an empty symbol.
				base.Tables.Add(new CurveTable(curve, new CalnoRen.Units.Prefix(1.0, string.Empty), false));
			}
		}

		private void OnCurveRemoved(object sender, Curve curve)
		{
			base.Tables.Remove(curve.Title);
		}

		private void OnCurvesAdded(object sender, Curve[] curves)
		{
			foreach (Curve curve in curves)
			{
				base.Tables.Add(new CurveTable(curve, new CalnoRen.Units.Prefix(1.0, string.Empty), false));
			}
		}
	}
}
