/*
 * Describes one concrete delivery record as an Entity Framework Core entity, covering mix
 * quantities, source plants, truck weight, delivery details, optional charges and volume, and
 * links it to a customer through CustomerId and the Customer navigation. Data annotations shape
 * the table: Required marks non-null columns, and Column(TypeName) fixes decimal precision, while
 * datetime(0) keeps no fractional seconds. Each Comment text is written into the database schema
 * as a column comment.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace TozinProject.Models;

public class Beton
{
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// By EF Core naming convention this is the foreign key for Customer. Because it is a
    /// non-nullable int, the relationship is required, so every record must point at a customer
    /// row.
    /// </summary>
    [Required]
    public int CustomerId { get; set; }

    [Required]
    [Comment("اسلامپ بتن")]
    public int Slamp { get; set; }

    /// <summary>
    /// decimal(13,2) keeps two digits after the point and up to eleven before it.
    /// </summary>
    [Required]
    [Comment("وزن مخصوص")]
    [Column(TypeName = "decimal(13,2)")]

    public decimal WeightMakhsoos { get; set; }

    [Required]
    [Comment("عیار بتن")]
    public int Ayar { get; set; }

    [Required]
    [Comment("مقدار سیمان")]
    public int Ciment { get; set; }

    [Required]
    [Comment("مقدار شن")]
    public int Shen { get; set; }

    [Required]
    [Comment("مقدار ماسه")]
    public int Maseh { get; set; }

    [Required]
    [Comment("مقدار آب")]
    public int Water { get; set; }

    [Required]
    [Comment("مقدار مواد افزودنی")]
    public int Afzoodani { get; set; }

    [Comment("کارخانه سیمان")]
    public string? CimentFactory { get; set; }

    [Comment("کارخانه شن")]
    public string? ShenFactory { get; set; }

    [Comment("کارخانه ماسه")]
    public string? MasehFactory { get; set; }

    [Required]
    [Comment("ردیف بتن")]
    public int BetonRow { get; set; }

    /// <summary>
    /// decimal(10,3) allows at most seven digits before the point and three after, so the largest
    /// storable value is 9999999.999.
    /// </summary>
    [Required]
    [Comment("وزن پر ماشین")]
    [Column(TypeName = "decimal(10,3)")]

    public decimal Weight { get; set; }

    [Comment("نام راننده")]
    public string? Driver { get; set; }

    [Comment("پمپ یا روش تخلیه")]
    public string? Pomp { get; set; }

    [Comment("آدرس تخلیه")]
    public string? TakhliehAddress { get; set; }

    [Comment("نوع بتن")]
    public string? BetonType { get; set; }

    [Comment("نوع سفارش")]
    public string? SefareshType { get; set; }

    [Comment("شرایط محیطی")]
    public string? SharayetMohiti { get; set; }

    [Comment("رده مقاومتی بتن")]
    public string? RadehMoghavemati { get; set; }

    [Comment("محل بتن ریزی")]
    public string? MahalBetonRizi { get; set; }

    [Comment("نوع سیمان")]
    public string? CimentType { get; set; }

    [Comment("دما")]
    public string? Temperature { get; set; }

    [Comment("تعداد دوران")]
    public int? CountRotation { get; set; }
    
    [Comment("تاخیر میکسر به دقیقه")]

    public int? Delay { get; set; }
        
    [Comment("جریمه میکسر")]
    [Column(TypeName = "decimal(13,0)")]

    public decimal? Penalty { get; set; }
    
    [Comment("انعام راننده")]
    [Column(TypeName = "decimal(13,0)")]

    public decimal? DriverTip { get; set; }

    /// <summary>
    /// decimal(5,2) caps the value at 999.99; a larger amount does not fit the column.
    /// </summary>
    [Comment("مقدار ترانسپورت - حمل")]
    [Column(TypeName = "decimal(5,2)")]

    
    public decimal? Transport { get; set; }
    
    [Comment("قیمت بتن")]
    [Column(TypeName = "decimal(13,0)")]

    public decimal? BetonFee { get; set; }
    
    /// <summary>
    /// It is required and limited by decimal(5,2) to 999.99. Unlike the nullable charge fields
    /// above, it must always have a value.
    /// </summary>
    [Required]
    [Comment("متراژ متر مکعب بتن")]
    [Column(TypeName = "decimal(5,2)")]

    public decimal Metraj { get; set; }
   
    /// <summary>
    /// The initializer takes local DateTime.Now when the object is constructed, not when it is
    /// saved. Rows read from the database get the stored value instead.
    /// </summary>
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
}
