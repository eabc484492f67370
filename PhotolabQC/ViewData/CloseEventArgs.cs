/*
 * Event data for a close: the close action, lab name, equipment id and optional result id.
 */
using PhotoLabQc.Input;

namespace PhotoLabQc.ViewData;

public class CloseEventArgs : EventArgs
{
    public CloseAction closeAction;
    public string? LabName;
    public Guid EquipmentId;
    public Guid? ResultId;

}
