/*
 * Two directions, Out as 0 and In as 1, each with a Persian display name.
 */
using System.ComponentModel.DataAnnotations;

namespace TozinProject.Enums
{
    public enum InOut
    {
        [Display(Name = "خروجی")]
        Out = 0,
        [Display(Name = "ورودی")]
        In = 1
    }
}
