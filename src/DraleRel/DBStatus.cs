/*
 * Six database status values. OK is first, so it has the value zero and is the default.
 */
namespace DraleRel;

public enum DBStatus
{
    OK,
    NoServer,
    NoDatabase,
    NoUsername,
    NoPassword,
    NoConnection
}
