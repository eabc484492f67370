/*
 * Equipment status codes, with Unknown as the zero default value.
 */
namespace NET6Data;

public enum EquipStatus
{
    Unknown = 0,
    Ok = 1,
    ExAction = 2,
    ExControl = 3
}
