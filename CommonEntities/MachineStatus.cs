/*
 * Three-level machine health status whose default value is Ok.
 */
namespace Common.Entities;

public enum MachineStatus
{
    Ok,
    Warning,
    Error
}
