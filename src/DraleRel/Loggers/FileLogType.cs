/*
 * Two log kinds. General is first, so it has the value zero and is the default.
 */
namespace DraleRel.Loggers;

public enum FileLogType
{
    General,
    Exception
}
