/*
 * Reports whether a license is enabled, with a message, plus a fresh Id and a UTC timestamp that
 * the constructor sets on creation.
 */
using System;

namespace Transfer
{
    public class License6Result
    {
        public License6Result()
        {
            Id = Guid.NewGuid();
            DateTime = DateTime.UtcNow;
        }

        public Guid Id { get; set; }
        public DateTime DateTime { get; set; }
        public string? Message { get; set; }
        public bool Enabled { get; set; }
    }
}
