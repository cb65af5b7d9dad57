/*
 * Maps a vehicle with its plate number and optional driver. The non-nullable MachineTypeId
 * requires it to belong to one MachineType, and Tozins exposes the Tozin rows that reference it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace TozinProject.Models;

public class Machin
{
    [Key]
    public int Id { get; set; }

    [Required]
    [Comment("پلاک ماشین")]
    public string Number { get; set; }

    [Comment("نام راننده")]
    public string? Driver { get; set; }
    
    [Required]
    public Guid UId { get; set; } = Guid.NewGuid();
    
    public int MachineTypeId { get; set; }
    
    [Comment("زمان ارسال به سرور")]
    public DateTime? SyncedAt { get; set; }

    public MachineType MachineType { get; set; }

    public ICollection<Tozin> Tozins { get; set; }
}
