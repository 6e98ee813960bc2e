/*
 * Holds a target's integer id and its name, which JSON carries as "id" and "name".
 */
using System.Text.Json.Serialization;

namespace Common.Entities;

public class TargetInfo
{
	[JsonPropertyName("id")]
	public int Id { get; set; }

	[JsonPropertyName("name")]
	public string Name { get; set; } = string.Empty;
}
