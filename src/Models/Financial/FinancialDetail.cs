/*
 * Defines an Entity Framework Core entity for one ledger entry: an amount posted to a financial
 * account, an optional opposite party, two stored remaining balances, descriptive texts, the user
 * and group it belongs to, a daily row number and sync, update and soft-delete markers.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TozinProject.Models.Financial;

public class FinancialDetail
{
    [Key]
    public int Id { get; set; }
    [Required]
    public Guid UId { get; set; } = Guid.NewGuid();
    [Required]
    public int FinancialAccountId { get; set; }
    public FinancialAccount financialAccount { get; set; }
    
    [Comment("طرف مقابل")]
    public Guid? OppositeUId { get; set; }
    [Required]
    [Column(TypeName = "decimal(18,2)")]
    public decimal Amount { get; set; }
    [Column(TypeName = "decimal(18,2)")]
    public decimal FinancialAccountRemain { get; set; }
    [Column(TypeName = "decimal(18,2)")]
    public decimal OppositeRemain { get; set; }
    
    [MaxLength(1000)]
    public string Comment { get; set; } = string.Empty;
    [MaxLength(500)]
    public string? DebitDescription { get; set; }
    [MaxLength(500)]
    public string? CreditDescription { get; set; }
    
    [Column(TypeName = "datetime(0)")]
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public int? UserId { get; set; }
    /// <summary>
    /// GroupId and DailyRow are non-nullable, so they are 0 unless assigned.
    /// </summary>
    public int GroupId { get; set; }
    public int DailyRow { get; set; }

    [Comment("یک فیلد جسون هست که اطلاعاتی از قبیل چک درون ان ذخیره می شود")]
    public string? Metadata { get; set; }

    [Comment("زمان ارسال به سرور")]
    [Column(TypeName = "datetime(0)")]
    public DateTime? SyncedAt { get; set; }
    [Column(TypeName = "datetime(0)")]
    public DateTime? UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }

    public User User { get; set; }
}
