namespace TozinProject.DTOs.Responses.Financial;

/// <summary>
/// The rows a booking wrote and their group.
/// </summary>
public record ReturnedAddFinancialDetailDTO
{
    public List<int> FinancialDetailIds { get; set; } = new();
    public int GroupId { get; set; }
}
