/*
 * Customer kinds with Persian display names. NormalAndTemporary is its own value 2, not a
 * combination of the other two.
 */
using System.ComponentModel.DataAnnotations;

namespace TozinProject.Enums
{
    public enum CustomerType
    {
        [Display(Name = "معمولی")]
        Normal = 0,
        [Display(Name = "موقت")]
        Temporary = 1,
        [Display(Name = "معمولی-موقت")]
        NormalAndTemporary = 2
    }
}
