/*
 * Holds the field values supplied when creating a customer, as a record with settable properties.
 */
using TozinProject.Enums;

namespace TozinProject.DTOs.Requests.Customer;

public record CustomerForCreateDTO
{
    public Guid UId { get; set; }
    public string? Name { get; set; }
    public string? Mobile { get; set; }
    public string? Phone { get; set; }
    public string? Phone2 { get; set; }
    public string? Fax { get; set; }
    public string? Address { get; set; }
    public decimal Credit { get; set; }
    public string? CustomerCode { get; set; }
    public decimal Remain { get; set; }
    public string? NationalCode { get; set; }
    /// <summary>
    /// CustomerStatus is a plain int, while CustomerType below uses the enum from
    /// TozinProject.Enums.
    /// </summary>
    public int CustomerStatus { get; set; }
    public string? ExtraCode { get; set; }
    /// <summary>
    /// Nullable bool, so it can be true, false or unset.
    /// </summary>
    public bool? IsSendSms { get; set; }
    public CustomerType CustomerType { get; set; }
    public string? BankCardNumber { get; set; }
}
