/*
 * Holds one flat row of weighing data: the empty and full weighings side by side, with customer,
 * product, user and SMS fields for the same entry. It has no behaviour. Every property is publicly
 * settable, so unset strings stay null and unset numbers stay zero.
 */
namespace TozinProject.DTOs.Responses.Weighing.Empty;
/// <summary>
/// As a record, two instances are equal when every property value matches, so changing a property
/// after use as a dictionary key changes its equality.
/// </summary>
public record EmptyDTO
{
    public int Id { get; set; }
    public string? Workshop { get; set; } //  کارگاه
    public int TozinMyFullId { get; set; }  //3  شماره پر 
    public int TozinMyFullType { get; set; } //3  نوع پر 
    public int EmptyId { get; set; }  // 3 خالی
    public int TozinRow { get; set; } // شماره ردیف توزین 
    public string? Comment { get; set; }
    public string? MachinNumber { get; set; }
    public string? MachineType_Name { get; set; }
    public int EmptyRow { get; set; } // شماره ردیف خالی
    /// <summary>
    /// Dates and times are kept as plain strings, and no format is checked here.
    /// </summary>
    public string? Empties_CreatedAt { get; set; }// تاریخ خالی
    public string? Empties_Date { get; set; }
    public string? Empties_Time { get; set; }
    public decimal Empties_Weight { get; set; }
    public string? Empties_Driver { get; set; }
    public decimal Empties_Price { get; set; }
    public decimal Oft { get; set; } // آفت
    public decimal Oft_Percent { get; set; } // درصد آفت
    public int FullRow { get; set; }//3 شماره ردیف پر
    public string? Fulls_CreatedAt { get; set; }//تاریخ پر
    public string? Fulls_Date { get; set; }//تاریخ پر
    public string? Fulls_Time { get; set; }//ساعت پر
    public decimal Fulls_Weight { get; set; }//وزن
    public string? FullDriver { get; set; }//راننده
    public decimal FullPrice { get; set; }//قیمت
    public string? FullEzhar { get; set; }//اظهار نامه
    /// <summary>
    /// NetWeight is set on its own; nothing in this record derives it from Fulls_Weight and
    /// Empties_Weight.
    /// </summary>
    public int NetWeight { get; set; }
    public string? Customers_Name { get; set; }
    public string? Customers_Phone { get; set; }
    public string? Customers_Mobile { get; set; }
    public string? Customers_Phone2 { get; set; }
    public string? Customers_Fax { get; set; }
    public string? Customers_Address { get; set; }
    public string? CustomerCode { get; set; }
    public string? ProductName { get; set; }
    public string? ProductCode { get; set; }
    public string? Users_Name { get; set; }
    /// <summary>
    /// With no SMS data set, SmsId and SmsStatus stay zero, so zero cannot be told apart from unset
    /// here.
    /// </summary>
    public int SmsId { get; set; }
    public string? SmsMessage { get; set; }
    public string? Sms_PhoneNumber { get; set; }
    public string? Sms_CreateAt { get; set; }
    public string? Sms_Fa_CreatedAt { get; set; }
    public int SmsStatus { get; set; }
    public string? Sms_SentAt { get; set; }
}
