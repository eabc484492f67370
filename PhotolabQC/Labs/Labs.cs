/*
 * Declares the handler delegate that reports a lab save with the sender, a success flag and a
 * name.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CommonValues;
using DataTransfer6;

namespace PhotoLabQc.Labs
{
    public delegate void LabSaved(object sender,bool success,string name);
}
