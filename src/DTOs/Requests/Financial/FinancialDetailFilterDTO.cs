/*
 * Holds optional criteria for listing financial detail rows, plus the paging fields of PagingDTO.
 */
using TozinProject.DTOs.Requests;
namespace TozinProject.DTOs.Requests.Financial;

public record FinancialDetailFilterDTO : PagingDTO
{
    public string? CustomerMobile { get; set; }
    public Guid? CustomerUId { get; set; }
    public int? FinancialAccountId { get; set; }
    /// <summary>
    /// FromDate and ToDate are separate nullable values, so either one can be left unset.
    /// </summary>
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public bool? ShowDeletedRows { get; set; }
}
