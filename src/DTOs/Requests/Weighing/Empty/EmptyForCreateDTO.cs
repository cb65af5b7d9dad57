using TozinProject.Common;

namespace TozinProject.DTOs.Requests.Weighing.Empty
{
    public record EmptyForCreateDTO
    {
        public DateTime EmptyDateTime { get; set; }
        public decimal EmptyWeight { get; set; }
        public string MachineNumber { get; set; }
        public int MachinetypeId { get; set; }
        public string Driver { get; set; }
        public decimal Oft { get; set; }
        /// <summary>
        /// A declared full weight; with no TozinMyFullId a new full row is made from it.
        /// </summary>
        public decimal FullWeight { get; set; }
        public int? TozinMyFullId { get; set; }
        public TozinMyFullType? TozinMyFullType { get; set; }
        public bool SendSms { get; set; }
        public string Comment { get; set; }
        public string WorkShop { get; set; }
        public int UserId { get; set; }
        public Guid? ReportId { get; set; }
    }
}
