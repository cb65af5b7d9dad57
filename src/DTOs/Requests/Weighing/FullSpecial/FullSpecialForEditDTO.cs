/*
 * Holds the input for editing an existing full-and-empty entry identified by TozinId; only that id
 * is checked, and the other values are bound as sent.
 */
using TozinProject.Enums;
using System.ComponentModel.DataAnnotations;

namespace TozinProject.DTOs.Requests.Weighing.FullSpecial
{
    public record FullSpecialForEditDTO
    {
        /// <summary>
        /// Required never fails on a non-nullable int, since a missing value binds as 0, so the
        /// Range check is what rejects 0 and negatives.
        /// </summary>
        [Required(ErrorMessage = "TozinId is Required")]
        [Range(1, int.MaxValue, ErrorMessage = "TozinId is required And greater than zero")]
        public int TozinId { get; set; }
        public DateTime FullSpecialDateTime { get; set; }
        public decimal FullWeight { get; set; }
        public string? MachineNumber { get; set; }
        public int MachinetypeId { get; set; }
        /// <summary>
        /// Unlike the create record, this names an existing empty-weight entry by id and has no
        /// receipt id list or group id.
        /// </summary>
        public int TozinEmptyId { get; set; }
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
    }
}
