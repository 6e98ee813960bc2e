/*
 * Database row mapping an original machine name to a new machine name.
 */
namespace Common.Entities;

public class MachineNameMap
{
	public int Id { get; set; }
	public string OriginalName { get; set; }
	public string NewMachineName { get; set; }
}
