using System.Collections.Generic;

namespace CalnoRen
{
    public sealed class AutoRanging : Ranging
    {
        /// <param name="supportedRanges">Ranges to choose from; null for all available ranges.</param>
        public AutoRanging(List<CurrentRange> supportedRanges = null)
        {
            SupportedCurrentRanges = supportedRanges;
        }

        /// <summary>
        /// Ranges from <paramref name="minRange"/> to <paramref name="maxRange"/>, starting at <paramref name="startRange"/>.
        /// </summary>
        public AutoRanging(CurrentRange minRange, CurrentRange maxRange, CurrentRange startRange, List<CurrentRange> supportedRanges = null)
            : this(supportedRanges)
        {
            MinimumCurrentRange = minRange;
            MaximumCurrentRange = maxRange;
            StartCurrentRange = startRange;
        }

        /// <summary>As above, with the ranges given by their CR bytes.</summary>
        public AutoRanging(sbyte minCRByte, sbyte maxCRByte, sbyte startCRByte)
            : this(new CurrentRange(minCRByte), new CurrentRange(maxCRByte), new CurrentRange(startCRByte))
        {
        }

        internal override void SendEncodedMethod(EncodedMethodV0 emData)
        {
            emData.SetCurrentRange(38, this.MinimumCurrentRange);
            emData.SetCurrentRange(39, this.MaximumCurrentRange);
            emData.SetCurrentRange(40, this.StartCurrentRange);
            // When autoranging is on, only the three current ranges are written.
            if (this.Autoranging)
                return;
            // Flag raised only when autoranging is off.
            emData.SetBool(64, 4096);
        }
    }
}
