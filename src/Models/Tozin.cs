/*
 * Defines an Entity Framework Core entity for one Tozin record, tying a required machine and user
 * to optional Full, FullSpecial, Beton and Empty records, a report, an SMS and a financial entry.
 * It also stores a row number, workshop and indicator text, an inspection flag, a form type, a
 * sync timestamp and a soft-delete flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using TozinProject.Common;
using TozinProject.Models.Financial;

namespace TozinProject.Models;

public class Tozin
{
    [Key]
    public int Id { get; set; }

    [Required]
    public Guid UId { get; set; }=Guid.NewGuid();

    [Comment("ردیف توزین")]
    public int TozinRow { get; set; }

    /// <summary>
    /// These foreign keys are nullable, so their links are optional; MachinId and UserId are
    /// non-nullable, which makes the machine and user required.
    /// </summary>
    public int? FullId { get; set; }
    public int? FullSpecialId { get; set; }
    public int? BetonId { get; set; }
    public int? EmptyId { get; set; }
    public int MachinId { get; set; }

    [Comment("توضیحات")]
    public string? Comment { get; set; }

    [Comment("نام کارگاه")]
    public string? Workshop { get; set; }

    [Comment("شماره نشاندهنده")]
    public int? Indicator { get; set; }

    [Comment("شماره ردیف قبض")]
    public int? ReportRow { get; set; }
    public Guid? ReportId { get; set; }
    public int UserId { get; set; }
    public int? SmsId { get; set; }

    [Comment("ایا این توزین در حالت بازرسی هست یا نیست")]
    public bool? Inspection { get; set; }

    [Comment("ای دی سند مالی")]
    public int? FinancialDetailId { get; set; }

    [Comment("ای دی های اسناد دریافت وجه از مشتری بابت این توزین")]
    public string? ReceiptFinancialDetailIds { get; set; }

    [Comment("زمان ارسال به سرور")]
    [Column(TypeName = "datetime(0)")]
    public DateTime? SyncedAt { get; set; }

    [Comment("نوع فرم زمانی که توزن انجام شده")]
    public TozinFormType? TozinFormType { get; set; }

    [Comment("وضعیت حذف")]
    public bool IsDeleted { get; set; }

    public User User { get; set; }
    public Machin Machin { get; set; }
    public Empty Empty { get; set; }
    public Full Full { get; set; }
    public FullSpecial FullSpecial { get; set; }
    public Beton Beton { get; set; }
    public Report Report { get; set; }
    public Sms Sms { get; set; }
    /// <summary>
    /// Loaded through FinancialDetailId; it stays null when that id is null.
    /// </summary>
    public FinancialDetail FinancialDetail { get; set; }
}
