/*
 * Declares enums for equipment command parameters and status; EquipStatus is stored as a byte.
 */
using DataValues.Interfaces;
using DataValues.Observables;
using Microsoft.Extensions.DependencyInjection;

namespace PhotoLabQc.Equipment
{
    public enum CmdParameter {Enter,Chart,Aim}
    public enum EquipStatus:byte {Unknown,Ok,ExAction,ExControl}
}
