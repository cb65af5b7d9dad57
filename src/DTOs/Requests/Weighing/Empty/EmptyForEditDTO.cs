namespace TozinProject.DTOs.Requests.Weighing.Empty
{
    /// <summary>
    /// A null member leaves the stored value as it is.
    /// </summary>
    public record EmptyForEditDTO
    {
        public int EmptyId { get; set; }
        public DateTime? EmptyDateTime { get; set; }
        public decimal? EmptyWeight { get; set; }
        public string Driver { get; set; }
        public decimal? Oft { get; set; }
    }
}
