namespace TozinProject.DTOs.Requests;

/// <summary>
/// Zero-based page of a list. Most callers never set PageSize, so its default lets their whole
/// list through.
/// </summary>
public record PagingDTO
{
    public int PageNumber { get; set; }
    public int PageSize { get; set; } = int.MaxValue;
}
