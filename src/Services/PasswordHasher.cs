/*
 * Hashes a plain password with BCrypt into a salted hash string, and checks a plain password
 * against such a stored hash.
 */
using System.Security.Cryptography;

namespace TozinProject.Services
{
    public static class PasswordHasher
    {
        public static string HashPassword(string password)
        {
          return  BCrypt.Net.BCrypt.HashPassword(password);
        }

        public static bool VerifyPassword(string password, string hashedPassword)
        {
            // مقایسه رمز خام با هش ذخیره شده
            return BCrypt.Net.BCrypt.Verify(password, hashedPassword);
        }

    }
}
