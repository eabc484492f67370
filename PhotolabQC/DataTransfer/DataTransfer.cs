/*
 * Declares the sender-based handler delegate for reporting transfer status with TransferEventArgs.
 */
using QcChart6;
using System.Windows;
using CommonValues;
using Microsoft.Extensions.DependencyInjection;
using DataValues.Interfaces;

namespace PhotoLabQc.DataTransfer
{
    public delegate void TransferStatus(object sender, TransferEventArgs transferEventArgs);
}
