/*
 * Records one logged action: which table, an optional record id, the action kind, optional data
 * and the acting user.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using TozinProject.Common;

namespace TozinProject.Models
{
    public class MyLog
    {
        [Key]
        public int Id { get; set; }
        public ActionTableNameLog TableName { get; set; }
        public int? RecordId { get; set; }
        public ActionLog Action { get; set; }
        public string? Data { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// There is no initializer, so this stays DateTime.MinValue unless the caller sets it.
        /// </summary>
        public DateTime CreatedAt { get; set; }
    }

}
