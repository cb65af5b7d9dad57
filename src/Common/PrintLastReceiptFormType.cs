/*
 * Receipt layouts for printing the last weighing, numbered from 0. Each value is one lower than
 * the TozinFormType member of the same name.
 */
using System.ComponentModel.DataAnnotations;

namespace TozinProject.Common
{
    public enum PrintLastReceiptFormType
    {
        [Display(Name = "Empty")]
        Empty =0,
        [Display(Name = "Full")]
        Full =1,
        [Display(Name = "FullSpecial")]
        FullSpecial =2,
        [Display(Name = "Beton")]
        Beton = 3,
    }
}
