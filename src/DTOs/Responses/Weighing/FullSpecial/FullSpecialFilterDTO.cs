using TozinProject.DTOs.Requests;

namespace TozinProject.DTOs.Responses.Weighing.FullSpecial;

/// <summary>
/// A null member does not filter; deleted rows are shown only when ShowDeletedRows is true.
/// </summary>
public record FullSpecialFilterDTO : PagingDTO
{
    public int? TozinId { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public bool? ShowDeletedRows { get; set; }
}
