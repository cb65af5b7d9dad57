/*
 * Holds the input for creating an entry with both a full and an empty weight, plus customer,
 * product, charges and SMS choice; it carries no validation, so values arrive as bound.
 */
using TozinProject.Enums;

namespace TozinProject.DTOs.Requests.Weighing.FullSpecial
{
    /// <summary>
    /// As a record, two instances are equal when every property matches, but
    /// ReceiptFinancialDetailIds is compared by list reference, not contents.
    /// </summary>
    public record FullSpecialForCreateDTO
    {
        public DateTime FullSpecialDateTime { get; set; }
        public decimal FullWeight { get; set; }
        public string? MachineNumber { get; set; }
        public int MachinetypeId { get; set; }
        public decimal EmptyWeight { get; set; }
        public string? Driver { get; set; }
        public bool SendSms { get; set; }
        public string? Comment { get; set; }
        public int UserId { get; set; }
        public int CustomerId { get; set; }
        public int ProductId { get; set; }
        public decimal Fee { get; set; }
        public decimal Tariff { get; set; }
        public decimal Transport { get; set; }
        public decimal Tax { get; set; }
        public decimal DiscountAmount { get; set; }
        public string? TakhliehAddress { get; set; }
        public InOut InOut { get; set; }
        public bool Use_Transport_In_FinancialDetail { get; set; }
        public Guid? ReportId { get; set; }
        /// <summary>
        /// Nullable, so readers must handle null as well as an empty list.
        /// </summary>
        public List<int>? ReceiptFinancialDetailIds { get; set; }
        public int? FinancialDetailGroupId { get; set; }
    }
}
