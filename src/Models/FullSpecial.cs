/*
 * Maps a loaded-vehicle weighing that also carries pricing: a unit fee, tax, value-added amount,
 * weighing tariff, transport cost and discount, each stored as decimal(13,2). Unlike Full, the
 * customer, product and driver are required. InOut and UseTransportInFinancialDetail record the
 * direction and whether transport is counted. The amounts are only stored here, and nothing in the
 * class adds them up.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using TozinProject.Enums;

namespace TozinProject.Models;

public class FullSpecial
{
    [Key]
    public int Id { get; set; }

    [Required]
    [Comment("وزن پر ماشین")]
    [Column(TypeName = "decimal(9,3)")]

    public decimal Weight { get; set; }

    /// <summary>
    /// This is non-nullable, so unlike Full.ProductId the product link is required.
    /// </summary>
    [Required]
    public int ProductId { get; set; }

    [Required]
    [Comment("فی کالا")]
    [Column(TypeName = "decimal(13,2)")]

    public decimal Fee { get; set; }

    [Required]
    [Comment("مالیات")]
    [Column(TypeName = "decimal(13,2)")]

    public decimal Tax { get; set; }

    [Required]
    [Comment("ارزش افزوده")]
    [Column(TypeName = "decimal(13,2)")]

    public decimal VATAmount { get; set; }

    [Required]
    [Comment("حق توزین")]
    [Column(TypeName = "decimal(13,2)")]

    public decimal Tariff { get; set; }

    [Required]
    [Comment("هزینه حمل")]
    [Column(TypeName = "decimal(13,2)")]

    public decimal Transport { get; set; }

    [Required]
    [Comment("تخفیف")]
    [Column(TypeName = "decimal(13,2)")]

    public decimal DiscountAmount { get; set; }

    [Comment("آدرس تخلیه")]
    public string? TakhliehAddress { get; set; }

    [Required]
    [Comment("نام راننده ماشین پر")]
    public string Driver { get; set; }

    [Required]
    public int CustomerId { get; set; }

    [Required]
    [Comment("ردیف توزین پر")]
    public int FullSpecialRow { get; set; }

    /// <summary>
    /// This is an enum property, which EF Core by default stores as its underlying integer.
    /// </summary>
    [Required]
    [Comment("یک ماشین ورودی صفر خروجی")]
    public InOut InOut { get; set; }

    /// <summary>
    /// This is a plain bool flag; the class itself does not use it to change Transport.
    /// </summary>
    [Required]
    [Comment("یک کرایه حمل در حساب اعمال می شود صفر اعمال نمی شود")]
    public bool UseTransportInFinancialDetail { get; set; }

    [Comment("تاریخ ثبت رکورد")]
    [Column(TypeName = "datetime(0)")]

    public DateTime CreatedAt { get; set; } = DateTime.Now;

    [Comment("زمان ارسال به سرور")]
    [Column(TypeName = "datetime(0)")]

    public DateTime? SyncedAt { get; set; }

    [Comment("تاریخ ویرایش رکورد")]
    [Column(TypeName = "datetime(0)")]

    public DateTime? UpdatedAt { get; set; }
    
    public virtual Customer Customer { get; set; }
    public virtual Product Product { get; set; }
}
