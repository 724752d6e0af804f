/*
 * Returns a signal's colour configuration, falling back to a new one when no dataset is given.
 */
using System;

namespace Nexus.Core.Shared.Data
{
    public static class DataSetHelper
    {
        public static SignalsConfiguration GetSignalConfiguration(ExperimentDataSet dataset, Guid signalId)
        {
            // Without a dataset the new configuration is stored nowhere, so each call gives a
            // fresh random colour; a dataset instead creates one once and keeps it.
            if (dataset == null)
            {
                return new SignalsConfiguration
                {
                    SignalId = signalId,
                    Color = ColorUtils.GetLineRandomColor()
                };
            }
            else
            {
                return dataset.GetSignalConfiguration(signalId);
            }
        }
    }
}
