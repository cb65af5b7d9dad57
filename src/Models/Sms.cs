/*
 * Maps one outgoing text message with its recipient, optional template parameters and pattern
 * code, the provider's reply, its cost and its status. It also records times for creation, sync
 * and delivery to the provider.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace TozinProject.Models;

public class Sms
{
    [Key]
    [Comment("ای دی جدول")]
    public int Id { get; set; }
    
    public string SmsMessage { get; set; }

    public string PhoneNumber { get; set; }
    
    [Comment("ارایه ای از پارامتر های پیامک")]
    public string? JsonParams { get; set; }
    
    [Comment("زمان ارسال به سرور")]
    [Column(TypeName = "datetime(0)")]
    public DateTime? SyncedAt { get; set; }
    
    [Column(TypeName = "datetime(0)")]
    [Comment("زمان ارسال به سرور پیامک")]
    public DateTime? SentAt { get; set; }
    
    /// <summary>
    /// This is a plain int rather than an enum, so the type does not check the codes listed in the
    /// column comment, and any int can be stored.
    /// </summary>
    [Comment("صفر هنوز به پنل پیامکی تحویل داده نشده یک تحویل داده شده دو از زمان ثبت پیامک بیش از 30 دقیقه گذشته و از مدار خارج شده سه با خطا مواجه شده مثل شبکه قطع بوده با شارژ پولی")]
    public int SmsStatus { get; set; }

    [Comment("پاسخ سرور پنل پیامکی")]
    public string? ResponseProvider { get; set; }
    
    [Comment("کد پترن که پیامک می خواد ارسال بشه")]
    public string? PatternCode { get; set; }
    
    /// <summary>
    /// decimal(10,3) allows up to seven digits before the point and three after.
    /// </summary>
    [Comment("هزینه پیامک")]
    [Column(TypeName = "decimal(10,3)")]
    public decimal? Cost { get; set; }
    
    [Column(TypeName = "datetime(0)")]
    [Comment("تاریخ ثبت رکورد")]
    public DateTime CreatedAt { get; set; } = DateTime.Now;
}
