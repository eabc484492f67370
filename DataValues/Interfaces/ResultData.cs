/*
 * Value type bundling processing and optional saving times, a comment, and equipment and lab
 * details.
 */
using System;

namespace DataValues.Interfaces;

public struct ResultData
{
    public DateTime ProcessedDateTime;
    public DateTime? SavedDateTime;
    public string Comment;
    public Guid EquipmentId;
    public string EquipmentName;
    public string LabName;
}
