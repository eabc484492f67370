/*
 * Carries file names, mail details, lab names, comment and equipment for a save-image event in
 * public fields, each null until set.
 */
using System;

namespace DataValues
{
    public class SaveImageEventArgs : EventArgs
    {
        public string? FileName;
        public string? ChartFileName;
        public string? emailAddress;
        public string? subject;
        public string? labName;
        public string? labFileName;
        public string? comment;
        public string? csname;
        public string? equipment;
        /// <summary>
        /// A string, so no date format is enforced here.
        /// </summary>
        public string? lastDate;
    }
}
