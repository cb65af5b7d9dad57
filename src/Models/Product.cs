/*
 * Maps a product with its price, status and codes. The unique index on Name makes the database
 * reject a second product with the same name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace TozinProject.Models;

[Index(nameof(Name), IsUnique = true)]
public class Product
{
    [Key]
    public int Id { get; set; }

    [Required]
    [MaxLength(100)]
    [Comment("نام کالا")]
    public string Name { get; set; }

    [Required]
    [Comment("قیمت کالا")]
    [Column(TypeName = "decimal(18,2)")]

    public decimal Price { get; set; }
    
    [Required]
    public Guid UId { get; set; } = Guid.NewGuid();
    
    [MaxLength(20)]
    [Comment("کد کالا")]
    public string? ProductCode { get; set; }
    
    /// <summary>
    /// New products start with status 1 from the initializer; other values carry no meaning in this
    /// class.
    /// </summary>
    [Comment("وضعیت کالا")]
    public int ProductStatus { get; set; } = 1;
    
    [Comment("زمان ارسال به سرور")]
    public DateTime? SyncedAt { get; set; }
    
    [MaxLength(50)]
    [Comment("کد اضافی برای ارتباط با سیستم های دیگر")]
    public string? ExtraCode { get; set; }
}
