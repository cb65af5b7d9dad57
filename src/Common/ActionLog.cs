/*
 * Kinds of change a log entry records, numbered from 1.
 */
namespace TozinProject.Common
{
    public enum ActionLog
    {
        Insert = 1,
        Update = 2,
        Delete = 3,
    }
}
