using System;
using System.Linq;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Progress event argument from an automatic versus OCPMeasurement.
    /// </summary>
    public class VersusOCPProgress
    {
        /// <summary>
        /// The measured drift in mV per second.
        /// </summary>
        public readonly float Delta_mV_s;

        /// <summary>
        /// The currently applied potential.
        /// </summary>
        public readonly float NewPotential;

        /// <summary>
        /// The current OCP measurement time in seconds.
        /// </summary>
        public readonly int OCPRunTime;

        /// <summary>
        /// tRunOCP is stored as OCPRunTime in whole seconds. The drift and potential are kept
        /// without unit conversion.
        /// </summary>
        public VersusOCPProgress(float delta_mV_s, float newPotential, int tRunOCP)
        {
            Delta_mV_s = delta_mV_s;
            NewPotential = newPotential;
            OCPRunTime = tRunOCP;
        }
    }
}
