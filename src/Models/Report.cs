/*
 * Describes a report entry with its display name, file name, group, order and flags, plus optional
 * extra queries held as JSON text. The three Lbl properties are NotMapped and turn each bool into
 * one of two fixed labels for display.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using TozinProject.Enums;

namespace TozinProject.Models;

public class Report
{
    /// <summary>
    /// No initializer sets this key, so EF Core generates a value for the Guid key when the entity
    /// is added.
    /// </summary>
    [Key]
    public Guid Id { get; set; }

    public string Name { get; set; }
    
    public string FileName { get; set; }
    
    [Comment("گروه گزارش")]
    public GroupNameReport GroupName { get; set; }

    public bool ShowPrintPreview { get; set; } = true;
    
    public bool IsReciept { get; set; }

    [Comment("ترتیب")]
    public int Sequence { get; set; }

    public int ReportRow { get; set; }
    
    [Comment("بازرسی")]
    public bool  Inspection { get; set; }
    
    [Comment("زمان ارسال به سرور")]
    public DateTime? SyncedAt { get; set; }
    
    [Comment("کوئری های اضافی که در یک جسون قرار میگیرند")]
    public string? SqlQuery { get; set; }
    
    [NotMapped]
    public string LblIsReciept => IsReciept ? "بله" : "خیر";
    
    [NotMapped]
    public string LblInspection => Inspection ? "بله" : "خیر";

    [NotMapped]
    public string LblShowPrintPreview => ShowPrintPreview ? "بله" : "خیر";
}
