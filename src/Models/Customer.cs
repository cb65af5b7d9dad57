/*
 * Maps the customer table that other entities reference through CustomerId. The unique Index on
 * Name makes the database reject saving a second customer with an existing name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using TozinProject.Enums;

namespace TozinProject.Models;

[Index(nameof(Name), IsUnique = true)]
public class Customer
{
    [Key]
    public int Id { get; set; }

    [Required]
    public string Name { get; set; }

    [MaxLength(20)]
    public string? Mobile { get; set; }

    [MaxLength(20)]
    public string? Phone { get; set; }

    [MaxLength(20)]
    public string? Phone2 { get; set; }

    [MaxLength(20)]
    public string? Fax { get; set; }
    
    [MaxLength(500)]
    public string? Address { get; set; }

    [Required]
    [Column(TypeName = "decimal(18,0)")]
    public decimal Credit { get; set; }
    
    [MaxLength(20)]
    public string? CustomerCode { get; set; }
    
    /// <summary>
    /// Each new instance gets a fresh Guid from the initializer, while loaded rows keep their
    /// stored value.
    /// </summary>
    [Required]
    public Guid UId { get; set; } = Guid.NewGuid();
    
    [Column(TypeName = "decimal(18,0)")]
    public decimal Remain { get; set; }
    
    public int CustomerStatus { get; set; } = 1;

    /// <summary>
    /// This is computed from Remain only and is not stored. A Remain of 0 returns an empty string,
    /// a negative balance such as -500 returns the first label, and a positive one such as 1200
    /// returns the second.
    /// </summary>
    [NotMapped]
    public string RemainStatus
    {
        get
        {
            if (Remain == 0) return "";
            return Remain < 0 ? "بستانکار" : "بدهکار";
        }
    }
    
    [MaxLength(20)]
    public string NationalCode { get; set; }

    [Comment("زمان ارسال به سرور")]
    [Column(TypeName = "datetime(0)")]
    public DateTime? SyncedAt { get; set; }
    
    [MaxLength(30)]
    public string ExtraCode { get; set; }
    
    [Comment("نوع طرف حساب")]
    public CustomerType CustomerType { get; set; }
    
    public bool? IsSendSms { get; set; }
    
    [Comment("شماره کارت بانکی")]
    public string? BankCardNumber { get; set; }
}
