/*
 * Report groups whose display names differ from several member names, such as SailorReport for
 * CustomerList.
 */
using System.ComponentModel.DataAnnotations;

namespace TozinProject.Enums
{
    public enum GroupNameReport
    {
        [Display(Name = "sss")]
        sss = 0,
        /// <summary>
        /// Members without an explicit value count on from sss at 0, so EmptyWeightList is 1 and
        /// Log is 8.
        /// </summary>
        [Display(Name = "EmptyWeightReport")]
        EmptyWeightList,
        [Display(Name = "FullWeightReport")]
        FullWeightList,
        [Display(Name = "FullSpecialWeightReport")]
        FullSpecialWeightList,
        [Display(Name = "BetonWeightReport")]
        BetonWeightList,
        [Display(Name = "SailorReport")]
        CustomerList,
        [Display(Name = "thingReport")]
        ProductList,
        [Display(Name = "AccReport")]
        FinancialDetail,
        [Display(Name = "Log")]
        Log
    }
}
