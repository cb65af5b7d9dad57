/*
 * Maps a text message template with its name, optional code, status, category and parameter JSON,
 * plus the full message text.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace TozinProject.Models;

public class SmsTemplate
{
    /// <summary>
    /// The key is named SmsId, which EF Core's Id or SmsTemplateId convention would not find. The
    /// Key attribute is what makes it the primary key.
    /// </summary>
    [Key]
    public int SmsId { get; set; }

    [Required]
    public string TemplateName { get; set; }

    public string? TemplateCode { get; set; }

    [Comment("وضعیت قالب")]
    public int TemplateStatus { get; set; }

    [Comment("یک خالی دو پر سه پرویژه چهار بتن")]
    public int? Category { get; set; }

    [Comment("محتوای کانفیک جیسون")]
    public string? TemplateParameter { get; set; }

    [Comment("محتوای کامل")]
    public string? FullContentMessageText { get; set; }
}
