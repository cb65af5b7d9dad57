using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TozinProject.Enums;

namespace TozinProject.Models.Financial;

public class FinancialAccount
{
    [Key]
    public int Id { get; set; }
    [Required]
    [MaxLength(200)]
    [Comment("نام حساب")]
    public string Name { get; set; }
    public FinancialAccountType AccountType { get; set; }
    public int? UserId { get; set; }
    public User User { get; set; }
    /// <summary>
    /// Written by the balance repair's SQL, not by EF.
    /// </summary>
    [Column(TypeName = "decimal(18,2)")]
    public decimal Remain { get; set; }
    [Comment("زمان ارسال به سرور")]
    [Column(TypeName = "datetime(0)")]
    public DateTime? SyncedAt { get; set; }

    /// <summary>
    /// Combo boxes without a DisplayMemberPath show the account's name.
    /// </summary>
    public override string ToString() => Name;
}
