namespace TozinProject.Common
{
    /// <summary>
    /// The full variants only, numbered from 1, so Full here is 1, not 2 as in TozinFormType.
    /// </summary>
    public enum TozinMyFullType
    {
        Full=1,
        FullSpecial=2,
        Beton=3,
    }       
}
