using Nexus.Core.Data;
using Nexus.Core.Signals;
using System;
using System.Collections.Generic;

namespace Nexus.Core.Shared.Data
{
    /// <summary>
    /// DataSet model
    /// </summary>
    public class ExperimentDataSet
    {
        /// <summary>
        /// Only ParserTypeId is fixed here. Metadata, Data and FilesHashes stay null until
        /// assigned.
        /// </summary>
        public ExperimentDataSet(Guid parserTypeId)
        {
            ParserTypeId = parserTypeId;
        }

        /// <summary>
        /// Unique identification for the DataSet
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Group structure in which the dataset is assigned.
        /// </summary>
        public ExperimentGroup Group { get; set; }

        /// <summary>
        /// Unique identification for the parser type
        /// </summary>
        public Guid ParserTypeId { get; }

        /// <summary>
        /// Name of the dataset
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Note about the dataset
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Original directory path of the loaded dataset
        /// </summary>
        public string OriginalPath { get; set; }

        /// <summary>
        /// Indexation number of the dataset within all loaded datasets
        /// </summary>
        public int? Index { get; set; }

        /// <summary>
        /// Metadata of the dataset
        /// </summary>
        public List<ExperimentMetaDataParameter> Metadata { get; set; }

        /// <summary>
        /// Data of the dataset
        /// </summary>
        public List<ExperimentSignal> Data { get; set; }

        /// <summary>
        /// List of hashes of the files opened with the parser
        /// </summary>
        public List<string> FilesHashes { get; set; }
        /// <summary>
        /// Keyed by signal id. The whole dictionary can be replaced only through
        /// SetSignalsConfiguration.
        /// </summary>
        public Dictionary<Guid, SignalsConfiguration> SignalsConfigurations { get; private set; } = new Dictionary<Guid, SignalsConfiguration>();

        /// <summary>
        /// On the first request for an id, creates and stores an entry with a random colour. Later
        /// calls return that same instance and colour.
        /// </summary>
        public SignalsConfiguration GetSignalConfiguration(Guid signalId)
        {
            if (!SignalsConfigurations.ContainsKey(signalId))
            {
                var config = new SignalsConfiguration()
                {
                    SignalId = signalId,
                    Color = ColorUtils.GetLineRandomColor()
                };
                SignalsConfigurations.Add(signalId, config);
            }
            return SignalsConfigurations[signalId];
        }
        /// <summary>
        /// Assigns a new random colour to the stored entry in place. If there is no entry, adds
        /// one, so the result is never missing.
        /// </summary>
        public SignalsConfiguration ChangeSignalColor(Guid id)
        {
            if (SignalsConfigurations.ContainsKey(id))
            {
                SignalsConfigurations[id].Color = ColorUtils.GetLineRandomColor();
            }
            else
            {
                var config = new SignalsConfiguration()
                {
                    SignalId = id,
                    Color = ColorUtils.GetLineRandomColor()
                };
                SignalsConfigurations.Add(id, config);
            }
            return SignalsConfigurations[id];
        }
        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made by the caller affect this
        /// dataset.
        /// </summary>
        public Dictionary<Guid, SignalsConfiguration> GetSignalsConfiguration()
        {
            return SignalsConfigurations;
        }

        /// <summary>
        /// Keeps the given dictionary by reference. With null, later ContainsKey calls throw.
        /// </summary>
        public void SetSignalsConfiguration(Dictionary<Guid, SignalsConfiguration> signalsConfiguration)
        {
            SignalsConfigurations = signalsConfiguration;
        }
    }

    public class SignalsConfiguration
    {
        public Guid SignalId { get; set; }
        public string Color { get; set; }
    }
}
