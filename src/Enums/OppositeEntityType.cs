/*
 * Two entity kinds, Customer as 1 and User as 2.
 */
namespace TozinProject.Enums
{
    public enum OppositeEntityType
    {
        Customer = 1,
        User = 2
    }
}
