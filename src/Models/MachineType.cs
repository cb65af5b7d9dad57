/*
 * Maps a vehicle category with its prices, weight limits and minimum concrete volume. The Machin
 * collection is the other side of Machin.MachineType, so one type serves many vehicles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace TozinProject.Models;

public class MachineType
{
    [Key]
    public int Id { get; set; }

    [Required]
    [MaxLength(100)]
    public string Name { get; set; }
    
    [Required]
    public Guid UId { get; set; } = Guid.NewGuid();
    
    [Column(TypeName = "decimal(18,2)")]
    public decimal Price { get; set; }

    [Column(TypeName = "decimal(18,2)")]
    public decimal SecondaryPrice { get; set; }
    
    [Required]
    [Column(TypeName = "decimal(18,2)")]
    public decimal MaxEmptyWeight { get; set; }
    
    [Required]
    [Column(TypeName = "decimal(18,2)")]
    public decimal MaxFullWeight { get; set; }
    
    /// <summary>
    /// decimal(3,1) keeps one digit after the point and at most 99.9 overall, for example 7.5.
    /// </summary>
    [Required]
    [Column(TypeName = "decimal(3,1)")]
    public decimal MinBetonVolume { get; set; }
    
    [MaxLength(10)]
    public string? Code { get; set; }
    
    /// <summary>
    /// No column type is set here, so this timestamp follows the provider's default date-time
    /// mapping instead of datetime(0).
    /// </summary>
    [Comment("زمان ارسال به سرور")]
    public DateTime? SyncedAt { get; set; }
    public ICollection<Machin> Machin { get; set; }
}
