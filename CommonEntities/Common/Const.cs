/*
 * Holds three lowercase service-name string constants.
 */
namespace Common;

public static class Const
{
    public const string TIERSVC_NAME = "tiersvc";
    public const string MSXPSVC_NAME = "msxpsvc";
    public const string HASVC_NAME = "hasvc";
}
