/*
 * Holds an event-viewer alert's keyword and description, both optional, under hyphenated JSON
 * names.
 */
using System.Text.Json.Serialization;

namespace Common.Entities;

public class EventViewerAlert
{
	[JsonPropertyName("event-viewer-keyword")]
	public string? Keyword { get; set; }

    [JsonPropertyName("event-viewer-description")]
    public string? Description { get; set; }
}
