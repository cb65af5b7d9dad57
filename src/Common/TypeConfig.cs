/*
 * Weighing kinds used for configuration, numbered from 0, with display names equal to the member
 * names.
 */
using System.ComponentModel.DataAnnotations;

namespace TozinProject.Common
{
    public enum TypeConfig
    {
        [Display(Name = "Empty")]
        Empty=0,
        [Display(Name = "Full")]
        Full=1,
        [Display(Name = "FullSpecial")]
        FullSpecial=2,
        [Display(Name = "Beton")]
        Beton=3

    }
}
