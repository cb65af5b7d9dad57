/*
 * Stores one named configuration as a JSON string, either for one user through UserId or as a
 * shared setting when UserId is null. The JSON is not parsed in this class.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace TozinProject.Models;

public class MyConfig
{
    [Key]
    public int Id { get; set; }
    
    [Comment("اگر نال باشه یعنی اطلاعات برای همه کاربران هست")]
    public int? UserId { get; set; }
    
    [Required]
    [Comment("نوع کانفیگ")]
    public string TypeConfig { get; set; }

    [Required]
    [Comment("محتوای کانفیک جیسون")]
    public string ValueJson { get; set; }
    
    public User User { get; set; }
}
