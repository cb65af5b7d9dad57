/*
 * Holds one weighing record flattened into a single row: the empty and full weighings with their
 * dates, times, weights, drivers and prices, plus Oft figures, net weight, customer contacts,
 * product, user and SMS status. It carries data only, with no logic of its own.
 */
namespace TozinProject.DTOs.Responses.Weighing.Full
{
    /// <summary>
    /// As a record, two instances are equal when every property value matches, and a
    /// with-expression copies all of them.
    /// </summary>
    public record FullDTO
    {
        public int Id { get; set; }
        public string? Workshop { get; set; }
        public int TozinMyFullId { get; set; }
        public int TozinMyFullType { get; set; }
        public int EmptyId { get; set; }
        public int TozinRow { get; set; }
        public string Comment { get; set; }
        public string Number { get; set; }
        public string MachineType_Name { get; set; }
        public int EmptyRow { get; set; }
        /// <summary>
        /// Timestamps stay as plain strings split into created-at, date and time, and nothing here
        /// parses or checks their format.
        /// </summary>
        public string Empties_CreatedAt { get; set; }
        public string Empties_Date { get; set; }
        public string Empties_Time { get; set; }
        public decimal Empties_Weight { get; set; }
        public string Empties_Driver { get; set; }
        public decimal Empties_Price { get; set; }
        public decimal Oft { get; set; }
        public decimal Oft_Percent { get; set; }
        public int FullRow { get; set; }
        public string Fulls_CreatedAt { get; set; }
        public string Fulls_Date { get; set; }
        public string Fulls_Time { get; set; }
        public decimal Fulls_Weight { get; set; }
        public string FullDriver { get; set; }
        public string TakhliehAddress { get; set; }
        public decimal FullPrice { get; set; }
        public string FullEzhar { get; set; }
        /// <summary>
        /// NetWeight is an int while both weights are decimal, and nothing here ties them together.
        /// </summary>
        public int NetWeight { get; set; }
        public string Customers_Name { get; set; }
        public string Customers_Phone { get; set; }
        public string Customers_Mobile { get; set; }
        public string Customers_Phone2 { get; set; }
        public string Customers_Fax { get; set; }
        public string Customers_Address { get; set; }
        public string CustomerCode { get; set; }
        public string ProductName { get; set; }
        public string ProductCode { get; set; }
        public string Users_Name { get; set; }
        /// <summary>
        /// Each instance holds the fields of one SMS only.
        /// </summary>
        public int SmsId { get; set; }
        public string SmsMessage { get; set; }
        public string Sms_PhoneNumber { get; set; }
        public string Sms_CreateAt { get; set; }
        public string Sms_Fa_CreatedAt { get; set; }
        public int SmsStatus { get; set; }
        public string Sms_SentAt { get; set; }
    }
}
