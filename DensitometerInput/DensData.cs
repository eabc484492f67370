/*
 * Carries a header and data string as event arguments.
 */
using System;

namespace DensitometerInput
{
    public class DensData : EventArgs
    {
        public string? Header;
        public string? Data;
    }
}
