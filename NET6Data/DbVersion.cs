/*
 * Holds one decimal version number under a long identifier.
 */
namespace NET6Data;

public class DbVersion
{
    public long Id { get; set; }

    public decimal Version { get; set; }
}
