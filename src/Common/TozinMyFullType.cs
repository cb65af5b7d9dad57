namespace TozinProject.Common
{
    /// <summary>
    /// Empty (no loaded weighing) is 0; the full variants are numbered from 1, so Full here is 1,
    /// not 2 as in TozinFormType.
    /// </summary>
    public enum TozinMyFullType
    {
        Empty=0,
        Full=1,
        FullSpecial=2,
        Beton=3,
    }       
}
