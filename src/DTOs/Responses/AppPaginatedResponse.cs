namespace TozinProject.DTOs.Responses;

/// <summary>
/// One page of a list and where it stands in the whole.
/// </summary>
public class AppPaginatedResponse<T>
{
    public T Data { get; set; }
    public PagingMetaData PagingMetaData { get; set; }
}

public class PagingMetaData
{
    public int CurrentPage { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
    public int TotalPages { get; set; }
}
