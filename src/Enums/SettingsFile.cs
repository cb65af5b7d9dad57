/*
 * Three members numbered from 0: Local, Global and User.
 */
namespace TozinProject.Enums
{
    public enum SettingsFile
    {
        Local = 0,
        Global = 1,
        User = 2
    }
}
