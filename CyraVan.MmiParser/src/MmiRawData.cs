/*
 * Mutable holder for a header, Digits byte, string values and header-is-date flag; Header and
 * Values start null.
 */
using System.Collections.Generic;

namespace CyraVan.MmiParser;

internal class MmiRawData
{
    #region EXPLICIT PROPS
    public string Header;
    public byte Digits;
    public List<string> Values;
    public bool IsHeaderDate;
    #endregion
}
