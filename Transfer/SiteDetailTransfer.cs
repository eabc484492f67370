/*
 * Describes a site by its Id and timestamp, with an optional name and key.
 */
using System;

namespace Transfer
{
    public class SiteDetailTransfer
    {
        #region SiteDetail Columns

        public Guid Id { get; set; }
        public DateTime DateTime { get; set; }
        public string? Name { get; set; }
        public string? Key { get; set; }

        #endregion SiteDetail Columns
    }
}
