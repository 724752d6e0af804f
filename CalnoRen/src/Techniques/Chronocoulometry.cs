using CalnoRen.Data;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// Two-step form of MultistepAmperometry whose four step settings are mirrored into Levels,
    /// with charge as the default y-axis.
    /// </summary>
    public class Chronocoulometry : MultistepAmperometry
    {

        /// <summary>
        /// The method identifier of Chronocoulometry.
        /// </summary>
        public const string MethodID = "cc";

        /// <summary>
        /// The name of Chronocoulometry.
        /// </summary>
        public const string Name = "Chronocoulometry";

        /// <summary>
        /// The short name of Chronocoulometry.
        /// </summary>
        public const string ShortName = "CC";

        /// <summary>
        /// Backing field for EFirstStep.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float eFirstStep;


        /// <summary>
        /// Backing field for ESecondStep.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float eSecondStep;


        /// <summary>
        /// Backing field for TFirstStep.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float tFirstStep;


        /// <summary>
        /// Backing field for TSecondStep.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float tSecondStep;

        /// <summary>
        /// Initializes a new instance of the <see cref="Chronocoulometry"/> class.
        /// </summary>
        public Chronocoulometry()
        {
            // nSteps must be 2 before the setters below run, so that ESecondStep reaches
            // Levels[1]. The defaults give +0.5 for 5, then -0.5 for 5.
            nSteps = 2;
            nCycles = 1;
            EFirstStep = 0.5f;
            TFirstStep = 5f;
            ESecondStep = -0.5f;
            TSecondStep = 5f;
            DefaultYAxis = DataArrayType.Charge;
        }

        /// <summary>
        /// Gets or sets the E first step.
        /// </summary>
        /// <value>The E first step.</value>
        public float EFirstStep
        {

            get
            {
                return eFirstStep;
            }

            set
            {
                SetField(ref eFirstStep, value, () => EFirstStep);
                // Requires Levels to hold at least one entry.
                Levels[0].Level = value;
            }
        }

        /// <summary>
        /// Gets or sets the E second step.
        /// </summary>
        /// <value>The E second step.</value>
        public float ESecondStep
        {

            get
            {
                return eSecondStep;
            }

            set
            {
                SetField(ref eSecondStep, value, () => ESecondStep);
                // With a single step, only eSecondStep keeps the value. UpdateLevels copies it into
                // Levels[1] once TSecondStep becomes nonzero.
                if (nSteps > 1)
                {
                    Levels[1].Level = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the T first step.
        /// </summary>
        /// <value>The T first step.</value>
        public float TFirstStep
        {

            get
            {
                return tFirstStep;
            }

            set
            {
                SetField(ref tFirstStep, value, () => TFirstStep);
                Levels[0].Duration = value;
            }
        }

        /// <summary>
        /// Gets or sets the T second step.
        /// </summary>
        /// <value>The T second step.</value>
        public float TSecondStep
        {

            get
            {
                return tSecondStep;
            }

            set
            {
                SetField(ref tSecondStep, value, () => TSecondStep);
                // This runs before the write below. A zero duration drops nSteps to 1, so
                // Levels[1] is left alone. Otherwise it has already copied tSecondStep and eSecondStep into
                // Levels[1].
                UpdateLevels();
                if (nSteps > 1)
                {
                    Levels[1].Duration = value;
                }
            }
        }
        #region Serialization and Equality

        #region Serialization

        /// <summary>
        /// Deserializes from specified string.
        /// </summary>
        /// <param name="contents">Input string.</param>
        public override void Deserialize(string contents)
        {
            // Base settings load first. The keys below then override the step fields, and lines
            // with other keys are skipped.
            base.Deserialize(contents);
            string id;
            string str = string.Empty;
            id = string.Empty;
            StringReader stringReader = new StringReader(contents);
            while (stringReader.Peek() > -1)
            {
                string str1 = stringReader.ReadLine();
                // str and id are shared across lines and rewritten by each split.
                ValueTextHelper.SplitKeyValue(str1, ref str, ref id);
                switch (str)
                {
                    case "Ed":
                        {
                            EFirstStep = ValueTextHelper.ParseFloat(id);
                            break;
                        }
                    case "td":
                        {
                            TFirstStep = ValueTextHelper.ParseFloat(id);
                            break;
                        }
                    case "Ee":
                        {
                            ESecondStep = ValueTextHelper.ParseFloat(id);
                            break;
                        }
                    case "te":
                        {
                            TSecondStep = ValueTextHelper.ParseFloat(id);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Serializes to the specified stream.
        /// </summary>
        /// <param name="tw">The stream to write to.</param>
        public override void Serialize(TextWriter tw)
        {
            // These keys must match the case labels in Deserialize so the settings read back.
            base.Serialize(tw);
            ValueTextHelper.WriteNamedFloat(tw, "Ed", EFirstStep);
            ValueTextHelper.WriteNamedFloat(tw, "td", TFirstStep);
            ValueTextHelper.WriteNamedFloat(tw, "Ee", ESecondStep);
            ValueTextHelper.WriteNamedFloat(tw, "te", TSecondStep);
        }

        /// <summary>
        /// Called when data is serialized.
        /// </summary>
        /// <param name="tw">The stream to write to.</param>
        protected override void OnSerialize(TextWriter tw)
        {
            // Writes the tag line "CC Settings" built from ToString.
            ValueTextHelper.WriteTagged(tw, ToString() + " Settings");
        }

        #endregion

        #region ToString

        public override string ToString()
        {
            return "CC";
        }

        public override string ToShortString()
        {
            return "CC";
        }

        /// <summary>
        /// Return method id string.
        /// </summary>
        /// <returns>String containing method id.</returns>
        public override string GetMethodID()
        {
            return MethodID;
        }

        #endregion

        /// <summary>
        /// Keeps nSteps and Levels[1] consistent with TSecondStep. When the duration is nonzero,
        /// Levels must already hold an entry at index 1.
        /// </summary>
        private void UpdateLevels()
        {
            // This is an exact float comparison, so only a duration of exactly 0 gives a
            // single-step method. Any other value, even a negative one, keeps two steps.
            if (TSecondStep == 0)
            {
                nSteps = 1;
            }
            else
            {
                nSteps = 2;
                Levels[1].Duration = tSecondStep;
                Levels[1].Level = eSecondStep;
            }
        }

        #endregion
    }
}
