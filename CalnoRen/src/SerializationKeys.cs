/// <summary>
/// Small internal enums that name the fields and parts of stored records, each numbered from 0,
/// plus one delegate for capability events.
/// </summary>
internal enum ParameterKind
{
    V = 0,
    R = 1,
    C = 2,
    G = 3,
    S = 4,
    T = 5,
}

internal enum ValueTypeKind
{
    V = 0,
    T = 1,
}

/// <summary>
/// Explicit numbers 0 to 11; as the unit classes show with their Type keys, a member's ToString
/// gives its name for use as a key, so renaming a member changes that text.
/// </summary>
internal enum CurveDataField
{
    Type = 0,
    XAxis = 1,
    YAxis = 2,
    XAxisDataArray = 3,
    YAxisDataArray = 4,
    ZAxisDataValue = 5,
    ZAxisDataValueType = 6,
    MeasType = 7,
    PeakList = 8,
    CorrosionButlerVolmer = 9,
    CorrosionTafel = 10,
    LevelsList = 11,
}

internal enum KeyValuePart
{
    Type = 0,
    Keys = 1,
    Values = 2,
}

/// <summary>
/// Ten fields, numbered 0 to 9.
/// </summary>
internal enum DataArrayField
{
    Type = 0,
    Index = 1,
    Description = 2,
    Unit = 3,
    DataValues = 4,
    DataValueType = 5,
    ArrayType = 6,
    OCPValue = 7,
    Hidden = 8,
    IntervalTime = 9,
}

internal enum ResultKind
{
    V = 0,
    S = 1,
    T = 2,
    R = 3,
}

/// <summary>
/// Handler that receives a DeviceCapabilityCode nested in MethodScriptDeviceCapabilities.
/// </summary>
internal delegate void MethodScriptCapabilityHandler(object sender, CalnoRen.Devices.MethodScriptDeviceCapabilities.DeviceCapabilityCode code);

internal enum UnitConversionKind
{
    Type = 0,
    XUnit = 1,
    OrgUnit = 2,
}

internal enum DisplayProperty
{
    Type = 0,
    Appearance = 1,
    Title = 2,
    Visible = 3,
    Hash = 4,
}

internal enum ChannelRangeKind
{
    Type = 0,
    OUnit = 1,
    MinCRange = 2,
}

internal enum ChannelKind
{
    Type = 0,
    OUnit = 1,
}
