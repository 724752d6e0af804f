namespace CalnoRen
{
    public sealed class AutoRanging : Ranging
    {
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
