namespace CalnoRen.Comm
{
    /// <summary>Field types of a CalnoRen4 data packet (each field starts with a one-character code).</summary>
    public enum FieldCode
    {
        potential,
        current,
        Ireal,
        status,
        calibRs,
        cell,
        a,
        adcBits,
        b,
        e,
        f,
        l,
        o,
        q,
        r,
        y
    }
}
