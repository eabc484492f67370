/*
 * Declares the handler delegate that carries CloseEventArgs when input finishes.
 */
using DataValues.Calculation;
using DataValues.Observables;
using DataValues.Records;

namespace PhotoLabQc.ViewData
{
    public delegate void InputFinishedDel(object sender, CloseEventArgs action);
}
