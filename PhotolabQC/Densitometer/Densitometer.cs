/*
 * Declares densitometer handler delegates: one takes a DensData list, the other an open flag.
 */
using DensitometerInput;
using System.Collections.Generic;
using System.Windows;

namespace PhotoLabQc.Densitometer
{
    public delegate void AllSet(object sender, List<DensData> densityvalues);
    public delegate void DensOpen(object sender, bool isOpen); 
}
