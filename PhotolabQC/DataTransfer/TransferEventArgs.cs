/*
 * Carries a progress message and a success flag for transfer status reports.
 */
using System;

namespace PhotoLabQc.DataTransfer;

public class TransferEventArgs: EventArgs
{
    public bool Success { get; set; }
    public string Message { get; set; }
}
