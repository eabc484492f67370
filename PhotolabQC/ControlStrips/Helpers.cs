/*
 * Reports whether a string parses as a double under the current culture.
 */
namespace PhotoLabQc.ControlStrips;

public static class Helpers
{
    public static bool IsStringDouble(string value)
    {
        return double.TryParse(value, out _);
    }
}
