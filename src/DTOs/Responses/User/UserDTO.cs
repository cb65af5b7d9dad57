namespace TozinProject.DTOs.Responses.User;

/// <summary>
/// A user as shown, without the password.
/// </summary>
public record UserDTO
{
    public int Id { get; set; }
    public Guid UId { get; set; }
    public string Name { get; set; }
    public string? Mobile { get; set; }
    public string? Address { get; set; }
    public string? NationalCode { get; set; }
    public string UserName { get; set; }
    public int UserStatus { get; set; }
    public string Role { get; set; }
    public DateTime? SyncedAt { get; set; }
}
