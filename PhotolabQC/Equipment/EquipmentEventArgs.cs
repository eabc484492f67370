using System;

namespace PhotoLabQc.Equipment;

/// <summary>
/// Carries the equipment id and the action for an equipment event.
/// </summary>
public class EquipmentEventArgs : EventArgs
{
    public Guid EquipmentId;             // The EquipmentId selected by the user
    public CmdParameter Parameter;   // Performed Action
}
