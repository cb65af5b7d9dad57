/*
 * Builds the context for EF Core design-time tools such as migrations, using AppConfiguration's
 * connection string with an auto-detected MySQL server version.
 */
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore;


namespace TozinProject.Data;

public class ApplicationDbContextFactory : IDesignTimeDbContextFactory<ApplicationDbContext>
{
    public ApplicationDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<ApplicationDbContext>();
        var connectionString = AppConfiguration.GetConnectionString();
        optionsBuilder.UseMySql(connectionString, ServerVersion.AutoDetect(connectionString));

        // Passing these options means the context's OnConfiguring fallback is skipped.
        return new ApplicationDbContext(optionsBuilder.Options);
    }
}
