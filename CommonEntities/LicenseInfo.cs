/*
 * Carries license validity and serial key under explicit JSON names. Saas has no attribute, so it
 * serializes under its property name, and it starts as a new SaasInfo rather than null.
 */
using System.Text.Json.Serialization;

namespace Common.Entities;

public class LicenseInfo
{
	public LicenseInfo(){ }

	[JsonPropertyName("valid")]
	public bool IsLicenseValid { get; set; }
	[JsonPropertyName("soft-serial-key")]
	public string SerialKey { get; set; } = string.Empty;
	public SaasInfo Saas { get; set; } = new SaasInfo();
}
