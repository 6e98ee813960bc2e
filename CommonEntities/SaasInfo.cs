/*
 * Declares an entity type that has no members.
 */
namespace Common.Entities;

public class SaasInfo
{
}
