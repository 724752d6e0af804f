namespace CalnoRen.Data;

/// <summary>
/// Marks a data array whose values are computed from other arrays rather than measured.
/// </summary>
public interface IFunctionDataArray
{
}
