/*
 * Declares delegate types used around charts: two callbacks that take a Guid id, and two
 * sender-based handlers that carry save-image event arguments or a saved flag.
 */
using DataTransfer6;
using DataValues.Calculation;
using DataValues.Observables;
using DataValues.Records;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;

using PhotoLabQc.DataTransfer;
using PhotoLabQc.Densitometer;
using Serilog;
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PhotoLabQc.Chart
{
    public delegate void CallCommentDel(Guid id); 
    public delegate void CallInputDel(Guid id);
    public delegate void SaveImageDel(object sender,DataValues.SaveImageEventArgs saveImageEventArgs);
    public delegate void savedelegate(object sender, bool saved);
}
