/*
 * Defines an Entity Framework Core entity for an account holder, with name, login, password,
 * contact details, a role string and an integer status. It also has collections of the tokens,
 * financial entries, financial accounts, Tozin records and configs linked to it. The status label
 * is computed from the status and is not stored.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TozinProject.Models;
public class User
{
    [Key]
    public int Id { get; set; }
    [Required]
    public Guid UId { get; set; }=Guid.NewGuid();
    
    [Required]
    [MaxLength(100)]
    [Comment("نام")]
    public string Name { get; set; }
    
    [MaxLength(20)]     
    public string? Mobile { get; set; }
    
    [MaxLength(500)]    
    public string? Address { get; set; }
    
    [MaxLength(20)]
    [Comment("کد ملی")]    
    public string? NationalCode { get; set; }
    
    [Required]
    [MaxLength(100)]
    [Comment("نام کاربری")]    
    public string UserName { get; set; }
    
    [Required]
    [MaxLength(100)]
    [Comment("رمز عبور")]    
    public string Password { get; set; }
    [Comment("زمان ارسال به سرور")]
    public DateTime? SyncedAt { get; set; }

    /// <summary>
    /// NotMapped keeps this out of the table; only UserStatus 0 yields the inactive label, so any
    /// other value, such as 1 or 2, yields the active one.
    /// </summary>
    [NotMapped]
    public string StatusLabele
    {
        get
        {
            if (UserStatus == 0)
            {
                return "غیر فعال";
            }
            return "فعال";
        }
    }

    [Comment("وضعیت کاربر - یک فعال صفر غیر فعال")]
    public int UserStatus { get; set; }=1;

    public string Role { get; set; } = "User";
    
    /// <summary>
    /// These collections are not initialized, so they are null until loaded or assigned.
    /// </summary>
    public ICollection<Token> Tokens { get; set; }
    public ICollection<TozinProject.Models.Financial.FinancialDetail> FinancialDetails { get; set; }
    public ICollection<TozinProject.Models.Financial.FinancialAccount> FinancialAccounts { get; set; }
    public ICollection<Tozin> Tozins { get; set; }
    public ICollection<MyConfig> MyConfigs { get; set; }
}
