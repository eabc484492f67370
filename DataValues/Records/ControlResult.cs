/*
 * Holds one control result: a step, a parameter name, a display order, and red, green, blue and
 * density values, all kept as given.
 */
namespace  DataValues.Records {
    public record ControlResult(short step, string parameter, int displayOrder, string red, string green, string blue, string density)
    {
        /// <summary>
        /// Only DisplayOrder and Parameter are settable, and changing either alters record equality
        /// and hash code.
        /// </summary>
        public int DisplayOrder { get; set; } = displayOrder;
        public string Parameter { get; set; } = parameter;
        public short Step { get; } = step;
        public string Red { get; } = red;
        public string Green { get; } = green;
        public string Blue { get; } = blue;
        public string Density { get; } = density;
    }
}
