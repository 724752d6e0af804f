
namespace CalnoRen.Data;

/// <summary>
/// Second derivative of a data array to another: the derivative of the derivative.
/// </summary>
public static class DataArraySecondDerivative
{
    public static DataArray GetDataArraySecondDerivative(DataArray xDataArray, DataArray yDataArray)
    {
        DataArray first = DataArrayDerivative.GetDataArrayDerivative(xDataArray, yDataArray);
        DataArray second = DataArrayDerivative.GetDataArrayDerivative(xDataArray, first);
        second.Description = "Second derivative";
        return second;
    }
}
