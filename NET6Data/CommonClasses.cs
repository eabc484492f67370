/*
 * Defines two plain data holders: one carrying an aim identifier, one carrying a backup progress
 * value with a message.
 */
using DataValues;
using System;


namespace NET6Data
{
    public class AimInputDetail
    {
        public Guid AimId { get; set; }
    }

    public class BackupProgress
    {
        public int progress { get; set; }
        public string message { get; set; }
    }
}
