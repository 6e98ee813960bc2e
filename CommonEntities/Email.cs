/*
 * Plain entity pairing an email address with an integer Id.
 */
namespace Common.Entities;

public class Email
{
	public int Id { get; set; }
	public string EmailAddress { get; set; } = string.Empty;
}
