using TozinProject.DTOs.Requests.Customer;

namespace TozinProject.Extensions.Filter;

public static class CustomerFilter
{
    /// <summary>
    /// Applies each criterion the filter sets; Name and Mobile match any part of the text.
    /// </summary>
    public static IQueryable<Models.Customer> FilterCustomer(this IQueryable<Models.Customer> query, CustomerFilterDTO filter)
    {
        if (filter.UId != null)
            query = query.Where(c => c.UId == filter.UId);
        if (!string.IsNullOrEmpty(filter.Name))
            query = query.Where(c => c.Name.Contains(filter.Name));
        if (!string.IsNullOrEmpty(filter.Mobile))
            query = query.Where(c => c.Mobile.Contains(filter.Mobile));
        if (filter.CustomerStatus != null)
            query = query.Where(c => c.CustomerStatus == filter.CustomerStatus);
        return query;
    }
}
