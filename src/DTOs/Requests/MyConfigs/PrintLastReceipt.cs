/*
 * Carries a request to print the last receipt. It names the report and the tozin record and picks
 * a form type.
 */
using System;
using TozinProject.Common;

namespace TozinProject.DTOs.Requests.MyConfigs
{
    public record PrintLastReceipt
    {
        public PrintLastReceipt()
        {
            // Defaults LastReceiptDate to the local current time, so a caller that never sets it
            // gets the moment of creation.
            LastReceiptDate = DateTime.Now;
        }
        public Guid ReportId { get; set; }
        public int TozinId { get; set; }
        public PrintLastReceiptFormType printLastReceiptFormType { get; set; }
        public DateTime LastReceiptDate { get; set; }
    }
}
