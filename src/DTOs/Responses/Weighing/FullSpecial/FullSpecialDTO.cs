/*
 * Flattens one full-special weighing and what is shown with it into one record. It holds the
 * weighing row itself, the full weighing with its prices, the customer and product, the user and
 * vehicle, the matching empty weighing, and the report and SMS text. Each blank line in the member
 * list starts the next of these groups. Most amounts are decimal, but NetWeight is an int, and
 * times come both as a DateTime and as separate date and time strings.
 */
using TozinProject.Enums;

namespace TozinProject.DTOs.Responses.Weighing.FullSpecial;

/// <summary>
/// One full-special weighing as the list, its receipt and its SMS show it.
/// </summary>
public record FullSpecialDTO
{
    public int TozinId { get; set; }
    public string? Comment { get; set; }
    public Guid? ReportId { get; set; }
    public int? ReportRow { get; set; }
    public bool Inspection { get; set; }
    public int NetWeight { get; set; }

    public int FullSpecialRow { get; set; }
    /// <summary>
    /// Only the full weighing's time comes as a DateTime; the empty side's EmptyCreatedAt is text.
    /// </summary>
    public DateTime FullSpecialCreatedAt { get; set; }
    public string FullSpecialDate { get; set; }
    public string FullSpecialTime { get; set; }
    public decimal FullSpecialWeight { get; set; }
    public string? FullSpecialDriver { get; set; }
    public decimal Tariff { get; set; }
    public decimal Fee { get; set; }
    public decimal FullProductPrice { get; set; }
    public decimal Tax { get; set; }
    public decimal VATAmount { get; set; }
    public decimal Transport { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal FullTotal { get; set; }
    public InOut InOut { get; set; }
    public string? TakhliehAddress { get; set; }
    /// <summary>
    /// Held as text rather than a bool.
    /// </summary>
    public string UseTransportInFinancialDetail { get; set; }

    public int CustomerId { get; set; }
    public string CustomerName { get; set; }
    public string? CustomerCode { get; set; }
    public string? CustomerExtraCode { get; set; }
    /// <summary>
    /// The remain's status comes separately, as text in CustomerRemainStatus.
    /// </summary>
    public decimal CustomerRemain { get; set; }
    public string CustomerRemainStatus { get; set; }
    public string? CustomerNationalCode { get; set; }
    public string? CustomerMobile { get; set; }
    public string? ProductName { get; set; }
    public string? ProductCode { get; set; }

    public int UserId { get; set; }
    public string UserNameFam { get; set; }
    public string MachinNumber { get; set; }
    public string MachineTypeName { get; set; }

    /// <summary>
    /// EmptyRow and the empty amounts are not nullable, though the empty side's text fields are.
    /// </summary>
    public int EmptyRow { get; set; }
    public string? EmptyCreatedAt { get; set; }
    public string? EmptyDate { get; set; }
    public string? EmptyTime { get; set; }
    public decimal EmptyWeight { get; set; }
    public string? EmptyDriver { get; set; }
    public decimal EmptyPrice { get; set; }
    public decimal EmptyOft { get; set; }
    /// <summary>
    /// Null when the full and empty weights are equal, as in the SQL list.
    /// </summary>
    public decimal? EmptyOftPercent { get; set; }

    public string? ReportName { get; set; }
    public string? SmsPhoneNumber { get; set; }
    public string? SmsMessage { get; set; }
    /// <summary>
    /// Names of the accounts that received this weighing's payments, joined with " - ".
    /// </summary>
    public string? ReceiptAccountNames { get; set; }
}
