/*
 * Carries the data for creating a full weighing as a record with settable properties, so two
 * instances with equal property values compare equal.
 */
namespace TozinProject.DTOs.Requests.Weighing.Full
{
    public record FullForCreateDTO
    {
        public DateTime FullDateTime { get; set; }
        public decimal FullWeight { get; set; }
        public string MachineNumber { get; set; }
        public int MachinetypeId { get; set; }
        /// <summary>
        /// TozinEmptyId may be null, but EmptyWeight is a plain decimal, so an unset EmptyWeight
        /// reads as 0 rather than null.
        /// </summary>
        public int? TozinEmptyId { get; set; }
        public decimal EmptyWeight { get; set; }
        public string Driver { get; set; }
        public bool SendSms { get; set; }
        public string Comment { get; set; }
        public string WorkShop { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Customer and product are optional, as on the edit record.
        /// </summary>
        public int? CustomerId { get; set; }
        public int? ProductId { get; set; }
        public string TakhliehAddress { get; set; }
        /// <summary>
        /// ReportId is a nullable Guid, so it may be left unset.
        /// </summary>
        public Guid? ReportId { get; set; }
    }
}
