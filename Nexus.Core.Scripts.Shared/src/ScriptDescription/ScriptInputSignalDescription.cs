/*
 * Input signal description that adds a source type, a source id and an attached ExperimentSignal.
 * Newtonsoft writes none of the three: the two properties carry JsonIgnore and the signal sits in
 * a private field. Equals adds the source type, the source id and the attached signal's id to the
 * base comparison. Copy fills a new instance through the base helpers.
 */
using System;
using Newtonsoft.Json;
using Nexus.Core.Scripts.Shared.enums;
using Nexus.Core.Signals;

namespace Nexus.Core.Scripts.Shared.ScriptDescription;

public class ScriptInputSignalDescription : BaseScriptSignalDescription
{
   private ExperimentSignal _signal;

   [JsonIgnore]
   public SignalSourceType SignalSource { get; set; }


   [JsonIgnore]
   public Guid SignalSourceId { get; set; }

   /// <summary>
   /// Also sets SignalSourceId from signal.Signal.Id, so both signal and its Signal must be
   /// non-null.
   /// </summary>
   public void SetSignal(ExperimentSignal signal)
   {
      _signal = signal;
      SignalSourceId = signal.Signal.Id;
   }

   public ExperimentSignal GetSignal() => _signal;


   public override bool Equals(object obj)
   {
      var other = obj as ScriptInputSignalDescription;

      if (other == null)
         return false;

      // Call the base class's Equals to compare inherited properties
      if (!base.Equals(other))
         return false;

      // Compare SignalSource
      if (this.SignalSource != other.SignalSource)
         return false;

      // Compare SignalSourceId
      if (this.SignalSourceId != other.SignalSourceId)
         return false;

      // Compare the signal IDs from GetSignal
         var thisSignalID = this.GetSignal()?.Signal?.Id; 
         var otherSignalID = other?.GetSignal()?.Signal?.Id;

         // The null-conditional reads let two descriptions without an attached signal compare
         // equal.
         return thisSignalID == otherSignalID;

   }

   internal ScriptInputSignalDescription Copy()
   {
      var result = (ScriptInputSignalDescription)this.CreateCopy();

      this.CopyBaseProperties(result);

      // Additional properties specific to ScriptInputSignalDescription
      result.SignalSource = SignalSource;
      result.SignalSourceId = SignalSourceId;
      // The null check keeps SetSignal from being handed null; the copy shares the same
      // ExperimentSignal object.
      if (GetSignal() != null)
         result.SetSignal(GetSignal());

      return result;
   }

   protected override BaseScriptSignalDescription CreateCopy()
   {
      return new ScriptInputSignalDescription();
   }
}
