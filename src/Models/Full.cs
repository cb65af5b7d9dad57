/*
 * Maps one loaded-vehicle weighing with its row number, weight, fee and optional unloading
 * address, linked to a customer and a product.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace TozinProject.Models;

public class Full
{
    [Key]
    public int Id { get; set; }

    [Required]
    [Comment("ردیف توزین پر")]
    public int FullRow { get; set; }

    [Required]
    [Comment("وزن پر ماشین")]
    [Column(TypeName = "decimal(9,3)")]

    public decimal Weight { get; set; }

    /// <summary>
    /// ProductId and CustomerId are both nullable, so both relationships are optional. A record can
    /// be saved with neither a product nor a customer, and the Customer and Product navigations are
    /// then null.
    /// </summary>
    public int? ProductId { get; set; }

    public int? CustomerId { get; set; }

    [Comment("نام راننده ماشین پر")]
    public string? Driver { get; set; }

    [Required]
    [Comment("حق توزین پر")]
    [Column(TypeName = "decimal(13,2)")]

    public decimal Price { get; set; }

    [Comment("آدرس تخلیه")]
    [MaxLength(1000)]
    public string? TakhliehAddress { get; set; }

    [Column(TypeName = "datetime(0)")]

    public DateTime CreatedAt { get; set; } = DateTime.Now;
    
    [Comment("زمان ارسال به سرور")]
    [Column(TypeName = "datetime(0)")]

    public DateTime? SyncedAt { get; set; }
    
    [Column(TypeName = "datetime(0)")]

    public DateTime? UpdatedAt { get; set; }
    
    public virtual Customer Customer { get; set; }
    
    public virtual Product Product { get; set; }
}
