/*
 * Each method narrows a Tozin query one Where per criterion that is set, so the criteria combine
 * with AND. Date bounds are checked against the CreatedAt of the row's FullSpecial or Beton part.
 */
using TozinProject.DTOs.Responses.Weighing.Beton;
using TozinProject.DTOs.Responses.Weighing.FullSpecial;

namespace TozinProject.Extensions.Filter;

/// <summary>
/// Weighing list filters; a criterion left null does not filter, and date bounds are inclusive.
/// </summary>
public static class WeighingFilter
{
    public static IQueryable<Models.Tozin> FilterFullSpecial(this IQueryable<Models.Tozin> query, FullSpecialFilterDTO filter)
    {
        if (filter.TozinId != null)
            query = query.Where(t => t.Id == filter.TozinId);
        if (filter.FromDate != null)
            query = query.Where(t => t.FullSpecial.CreatedAt >= filter.FromDate);
        // The bound compares full date and time, so a ToDate at 00:00 drops the rest of that day,
        // while a ToDate at 23:59:59 keeps it.
        if (filter.ToDate != null)
            query = query.Where(t => t.FullSpecial.CreatedAt <= filter.ToDate);
        return query;
    }

    public static IQueryable<Models.Tozin> FilterBetons(this IQueryable<Models.Tozin> query, BetonFilterDTO filter)
    {
        if (filter.TozinId != null)
            query = query.Where(t => t.Id == filter.TozinId);
        if (filter.FromDate != null)
            query = query.Where(t => t.Beton.CreatedAt >= filter.FromDate);
        if (filter.ToDate != null)
            query = query.Where(t => t.Beton.CreatedAt <= filter.ToDate);
        return query;
    }
}
