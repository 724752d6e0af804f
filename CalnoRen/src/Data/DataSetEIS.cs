/*
 * Builds the column layout of an impedance-spectroscopy data set and keeps its derived columns in
 * step with the measured ones. The public constructor registers measured and informational arrays.
 * All three ways of building a set end in AddDerivedDataArrays, which appends admittance and
 * series-capacitance columns computed from the frequency and impedance columns. When a set is
 * loaded from a JsonBag or a JsonReader, the stored Cs, CsRe, CsIm and Y arrays are dropped first,
 * so they are rebuilt from the loaded data.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalnoRen.DataFiles;
using CalnoRen.Units;

namespace CalnoRen.Data
{
    public class DataSetEIS : DataSetCommon
    {
        /// <summary>
        /// The arrays that take measured values (the computed function arrays left out).
        /// </summary>
        public List<DataArray> CompatibleArrays => arrays.FindAll(a => !(a is IFunctionDataArray));

        #region Constructors
        /// <summary>
        /// Registers the columns in a fixed order: impedance values under the Current and Potential
        /// types, then time, frequency, the ZRe/ZIm/Z/Phase columns, the AC and DC signal columns
        /// and four informational arrays; the derived columns come last.
        /// </summary>
        public DataSetEIS()
        {
            this.AddDataArray(new DataArrayCurrents("Z' (\u03A9)", DataArrayType.Current));
            this.AddDataArray(new DataArrayPotentials("-Z'' (\u03A9)", DataArrayType.Potential));
            this.AddDataArray(new DataArrayTime("Time (s)"));

            this.AddArray(DataArrayType.Frequency, new DataArray("Frequency (Hz)", new Hertz(), DataArrayType.Frequency), false);

            DataArray zRe = new DataArray("Z\' (\u03A9)", new RealImpedanceUnit(), DataArrayType.ZRe);
            DataArray zIm = new DataArray("-Z\'\' (\u03A9)", new ImaginaryImpedanceUnit(), DataArrayType.ZIm);

            this.AddDataArray(zRe);
            this.AddDataArray(zIm);
            this.AddDataArray(new DataArray("|Z\u0305| (\u03A9)", new ImpedanceUnit(), DataArrayType.Z));
            this.AddDataArray(new DataArray("-Phase (\u00B0)", new CalnoRen.Units.Phase(), DataArrayType.Phase));
            this.AddDataArray(new DataArrayCurrents("Iac", DataArrayType.Iac));
            this.AddDataArray(new DataArrayCurrents("mIdc", DataArrayType.miDC));
            this.AddDataArray(new DataArray("mEdc", new Volt(), DataArrayType.mEdc));
            this.AddDataArray(new DataArray("Eac (V)", new Volt(), DataArrayType.Eac));

            AddArray(DataArrayType.nPointsAC, new DataArray("Number of Data Points", new FixedUnit("Int"), DataArrayType.nPointsAC), true);
            AddArray(DataArrayType.realtintac, new DataArray("Recommended time per data point", new FixedUnit("s"), DataArrayType.realtintac), true);
            AddArray(DataArrayType.ymean, new DataArray("Mean - Y", new FixedUnit("Mean - Y"), DataArrayType.ymean), true);
            AddArray(DataArrayType.debugtext, new DataArray("Debug - String",new FixedUnit(string.Empty), DataArrayType.debugtext), true);
            AddDerivedDataArrays();
        }

        /// <summary>
        /// Accepts only true, and passing false throws. It adds none of the arrays the public
        /// constructor adds, which gives DataSetEISFromJson an empty set for ReadFromJsonAsync to
        /// fill.
        /// </summary>
        private DataSetEIS(bool set)
        {
            if (!set)
            {
                throw new Exception("Set to true");
            }
        }

        /// <summary>
        /// After the base class restores the arrays, the last Cs, CsRe, CsIm and Y arrays are
        /// removed if present, so AddDerivedDataArrays recreates them; YRe and YIm are kept when
        /// they exist.
        /// </summary>
        public DataSetEIS(JsonBag bag, Version coreVersion) : base(bag, coreVersion)
        {
            if (this.ContainsArrayType(DataArrayType.Cs))
            {
                this.Remove(this.GetLastOfType(DataArrayType.Cs));
            }
            if (this.ContainsArrayType(DataArrayType.CsRe))
            {
                this.Remove(this.GetLastOfType(DataArrayType.CsRe));
            }
            if (this.ContainsArrayType(DataArrayType.CsIm))
            {
                this.Remove(this.GetLastOfType(DataArrayType.CsIm));
            }
            if (this.ContainsArrayType(DataArrayType.Y))
            {
                this.Remove(this.GetLastOfType(DataArrayType.Y));
            }
            this.AddDerivedDataArrays();
        }
        /// <summary>
        /// Fills an empty set from the private constructor asynchronously, passing the cancellation
        /// token through. It then applies the same removal and rebuild of derived arrays as the
        /// JsonBag constructor.
        /// </summary>
        public static async Task<DataSet> DataSetEISFromJson(JsonReader jr, Version coreVersion, CancellationToken cancellationToken)
        {
            DataSetEIS dataSet = new DataSetEIS(true);
            await (DataSet.ReadFromJsonAsync(jr, dataSet, coreVersion, cancellationToken)).ConfigureAwait(false);

            if (dataSet.ContainsArrayType(DataArrayType.Cs))
            {
                dataSet.Remove(dataSet.GetLastOfType(DataArrayType.Cs));
            }
            if (dataSet.ContainsArrayType(DataArrayType.CsRe))
            {
                dataSet.Remove(dataSet.GetLastOfType(DataArrayType.CsRe));
            }
            if (dataSet.ContainsArrayType(DataArrayType.CsIm))
            {
                dataSet.Remove(dataSet.GetLastOfType(DataArrayType.CsIm));
            }
            if (dataSet.ContainsArrayType(DataArrayType.Y))
            {
                dataSet.Remove(dataSet.GetLastOfType(DataArrayType.Y));
            }
            dataSet.AddDerivedDataArrays();
            return dataSet;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// This function Adds the Derived DataArrays Y, YRe, YIm, Cs, CsRe and CsIm if they are not present.
        /// </summary>
        public void AddDerivedDataArrays()
        {
            //Derived Dataarrays are only calculated if they don't exist!!!!
            DataArray frequencies = this.GetLastOfType(DataArrayType.Frequency), zs, zRe, zIm;
            
            bool recalc;
            DataArray cs;

            // Each input is the last array of its type, so when several arrays share a type the
            // newest one feeds the derived columns.
            zs = this.GetLastOfType(DataArrayType.Z);
            zRe = this.GetLastOfType(DataArrayType.ZRe);
            zIm = this.GetLastOfType(DataArrayType.ZIm);

            //We always need Y and YRe and YIm -> so add if not present
            if(!this.ContainsArrayType(DataArrayType.Y))
                this.AddArray(DataArrayType.Y, new DataArrayAdmittance(zRe, zIm, DataArrayType.Y, new CalnoRen.Units.AdmittanceUnit()), false);
            if(!this.ContainsArrayType(DataArrayType.YRe))
                this.AddArray(DataArrayType.YRe, new DataArrayAdmittance(zRe, zIm, DataArrayType.YRe, new CalnoRen.Units.RealAdmittanceUnit()), false);
            if (!this.ContainsArrayType(DataArrayType.YIm))
                this.AddArray(DataArrayType.YIm, new DataArrayAdmittance(zRe, zIm, DataArrayType.YIm, new CalnoRen.Units.ImaginaryAdmittanceUnit()), false);

            //Cs
            recalc = false;
            // Cs is also rebuilt when its length differs from NPoints, in which case the stale
            // array is removed first; CsRe and CsIm below are only added when missing.
            if (!this.ContainsArrayType(DataArrayType.Cs))
            {
                recalc = true;
            }
            else
            {
                cs = this.GetLastOfType(DataArrayType.Cs);
                if (cs.Count != this.NPoints)
                {
                    this.Remove(cs);
                    recalc = true;
                }
            }
            if (recalc)
            {
                // Cs = 1 / (f · 2π · ZIm) at each point i; for example f = 1000 Hz and ZIm =
                // 159.15 Ω give 1 / (6283.2 · 159.15) ≈ 1.0e-6 F.
                this.AddArray(DataArrayType.Cs, new DataArrayCustomFunc("Cs (F)", (arg, i) => new GenericValue(1.0 / (arg[0][i].Value * 2.0 * Math.PI * arg[1][i].Value)), new DataArray[] { frequencies, zIm }, new CalnoRen.Units.Farad(), DataArrayType.Cs), false);
            }


            //CsRe
            if (!ContainsArrayType(DataArrayType.CsRe))
            {
                // CsRe = ZIm / (f · 2π · |Z|²); for example f = 1000 Hz, |Z| = 200 Ω and ZIm = 100
                // Ω give 100 / (6283.2 · 40000) ≈ 3.98e-7 F.
                this.AddArray(DataArrayType.CsRe, new DataArrayCustomFunc("Cs(Real) (F)", (arg, i) =>
                    new GenericValue(arg[2][i].Value / (arg[0][i].Value * 2.0 * Math.PI * Math.Pow(arg[1][i].Value, 2))),
                    new DataArray[] { frequencies, zs, zIm }, new FahradReal(), DataArrayType.CsRe), false);
            }

            //Cs Im
            if (!ContainsArrayType(DataArrayType.CsIm))
            {
                // Same formula as CsRe, with ZRe in the numerator in place of ZIm.
                this.AddArray(DataArrayType.CsIm, new DataArrayCustomFunc("Cs(Imaginary) (F)", (arg, i) =>
                    new GenericValue(arg[2][i].Value / (arg[0][i].Value * 2.0 * Math.PI * Math.Pow(arg[1][i].Value, 2))),
                    new DataArray[] { frequencies, zs, zRe }, new FahradImaginary(), DataArrayType.CsIm), false);
            }
        }
        #endregion
    }
}
