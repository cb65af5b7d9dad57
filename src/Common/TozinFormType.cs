/*
 * Weighing form kinds, numbered from 1, unlike the 0-based enums with the same member names.
 */
namespace TozinProject.Common
{
    public enum TozinFormType
    {
        Empty=1,
        Full=2,
        FullSpecial=3,
        Beton=4,
    }       
}
