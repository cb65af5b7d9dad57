/*
 * Holds optional customer search criteria plus the paging fields inherited from PagingDTO. Every
 * criterion is nullable.
 */
using TozinProject.DTOs.Requests;
namespace TozinProject.DTOs.Requests.Customer;

public record CustomerFilterDTO:PagingDTO
{
    public Guid? UId { get; set; }
    public string? Name { get; set; }
    public string? Mobile { get; set; }
    public int? CustomerStatus { get; set; }
}
