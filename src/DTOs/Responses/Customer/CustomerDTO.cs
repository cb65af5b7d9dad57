using TozinProject.Enums;

namespace TozinProject.DTOs.Responses.Customer;

public record CustomerDTO
{
    public int Id { get; set; }
    public Guid UId { get; set; }
    public string Name { get; set; }
    public string? Mobile { get; set; }
    public string? Phone { get; set; }
    public string? Phone2 { get; set; }
    public string? Fax { get; set; }
    public string? Address { get; set; }
    public decimal Credit { get; set; }
    public string? CustomerCode { get; set; }
    public decimal Remain { get; set; }
    public string RemainStatus { get; set; }
    public int CustomerStatus { get; set; }
    public string NationalCode { get; set; }
    public DateTime? SyncedAt { get; set; }
    public string ExtraCode { get; set; }
    public CustomerType CustomerType { get; set; }
    public bool? IsSendSms { get; set; }
    public string? BankCardNumber { get; set; }
    public string CustomerTypeLabel { get; set; }
    public string CustomerStatusLabel { get; set; }
    public string IsSendSmsLabel { get; set; }
}
