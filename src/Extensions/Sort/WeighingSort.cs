using TozinProject.DTOs.Responses.Weighing.Beton;
using TozinProject.DTOs.Responses.Weighing.FullSpecial;

namespace TozinProject.Extensions.Sort;

/// <summary>
/// Weighing list order: by weighing time, then by id, so that pages do not overlap.
/// </summary>
public static class WeighingSort
{
    public static IQueryable<Models.Tozin> SortFullSpecial(this IQueryable<Models.Tozin> query, FullSpecialFilterDTO filter) =>
        query.OrderBy(t => t.FullSpecial.CreatedAt).ThenBy(t => t.Id);

    public static IQueryable<Models.Tozin> SortBetons(this IQueryable<Models.Tozin> query, BetonFilterDTO filter) =>
        query.OrderBy(t => t.Beton.CreatedAt).ThenBy(t => t.Id);
}
