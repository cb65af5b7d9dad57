namespace TozinProject.DTOs.Requests.Customer;

/// <summary>
/// The fields of a new customer; UId names the customer being edited.
/// </summary>
public record CustomerForEditDTO : CustomerForCreateDTO;
