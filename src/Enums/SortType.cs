/*
 * Sort directions numbered from 1, displayed as ASC and DESC.
 */
using System.ComponentModel.DataAnnotations;

namespace TozinProject.Enums
{
    public enum SortType
    {
        [Display(Name = "ASC")]
        ASCENDING = 1,
        [Display(Name = "DESC")]
        DESCENDING = 2
    }
}
