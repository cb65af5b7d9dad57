using TozinProject.DTOs.Requests;

namespace TozinProject.DTOs.Responses.Weighing.Beton;

/// <summary>
/// A null member does not filter.
/// </summary>
public record BetonFilterDTO : PagingDTO
{
    public int? TozinId { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
}
