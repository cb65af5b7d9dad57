/*
 * Stores an issued token string with its expiry and creation time for a user. No annotations are
 * used, so EF Core maps Id and UserId by convention.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace TozinProject.Models;

public class Token
{
    public int Id { get; set; }

    public string TokenValue { get; set; }

    public DateTime Expiration { get; set; }

    public int UserId { get; set; }

    public DateTime CreatedAt { get; set; }

    public User User { get; set; }
}
