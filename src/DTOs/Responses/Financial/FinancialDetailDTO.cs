namespace TozinProject.DTOs.Responses.Financial;

/// <summary>
/// One row of a statement or receipt. FinancialAccountId and OppositeUId are text because the
/// statement's opening row selects '' for them.
/// </summary>
public record FinancialDetailDTO
{
    public int? Id { get; set; }
    public decimal? BedAmount { get; set; }
    public decimal? BesAmount { get; set; }
    public decimal? Remain { get; set; }
    public string? RemainStatus { get; set; }
    public string? Comment { get; set; }
    public int? DailyRow { get; set; }
    public string? CreatedAt { get; set; }
    public DateTime? CreatedAtEN { get; set; }
    public string? TimeAt { get; set; }
    public string? DebitDescription { get; set; }
    public string? CreditDescription { get; set; }
    public string? FinancialAccountId { get; set; }
    public string? OppositeUId { get; set; }
    public bool IsDeleted { get; set; }
}
