/*
 * Declares the close actions for input and a focus handler delegate that takes PositionEventArgs.
 */
using DataTransfer6;
using DataValues.Calculation;
using DataValues.Records;
using System.Windows;

namespace PhotoLabQc.Input
{
    public enum CloseAction { Cancel, Close, Chart, Next, Delete, Exit }
    public delegate void Focus(object sender, PositionEventArgs positionEventArgs);
}
