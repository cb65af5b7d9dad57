/*
 * Maps one empty-vehicle weighing, holding a row number, the measured weight, an optional driver
 * name and the fee charged, along with creation, sync and update times. Unlike the loaded-vehicle
 * records, it has no customer or product link.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace TozinProject.Models;

public class Empty
{
    [Key]
    public int Id { get; set; }

    [Required]
    [Comment("ردیف توزین خالی")]
    public int EmptyRow { get; set; }

    /// <summary>
    /// decimal(9,3) allows values up to 999999.999.
    /// </summary>
    [Required]
    [Column(TypeName = "decimal(9,3)")]

    public decimal Weight { get; set; }

    [Comment("نام راننده ماشین خالی")]
    public string? Driver { get; set; }

    [Required]
    [Comment("مبلغ حق توزین خالی")]
    [Column(TypeName = "decimal(13,2)")]

    public decimal Price { get; set; }

    [Required]
    [Column(TypeName = "decimal(8,2)")]

    public decimal Oft { get; set; }

    [Column(TypeName = "datetime(0)")]

    public DateTime CreatedAt { get; set; } = DateTime.Now;
    
    [Comment("زمان ارسال به سرور")]
    [Column(TypeName = "datetime(0)")]
    public DateTime? SyncedAt { get; set; }
    
    [Column(TypeName = "datetime(0)")]

    public DateTime? UpdatedAt { get; set; }
}
