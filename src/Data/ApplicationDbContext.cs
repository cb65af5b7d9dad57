/*
 * Defines the Entity Framework Core context that maps the application's entities to a MySQL
 * database. When no options are passed in, OnConfiguring connects using AppConfiguration's
 * connection string. OnModelCreating sets the character set and collation, maps the static
 * MiladiToShamsi method to a database function, and gives many entities timestamp columns that
 * default to CURRENT_TIMESTAMP. It also wires relationships with explicit delete behaviours and
 * seeds fixed rows. The seeded permission config points at seeded user 1, so those two seeds
 * depend on each other.
 */
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using TozinProject.Enums;
using TozinProject.Helpers;
using TozinProject.Models;
using TozinProject.Models.Financial;

namespace TozinProject.Data;

public class ApplicationDbContext : DbContext
{
    /// <summary>
    /// With this constructor no options are supplied, so OnConfiguring has to provide the MySQL
    /// connection.
    /// </summary>
    public ApplicationDbContext() { }


    /// <summary>
    /// Options passed here mark the builder as configured, so OnConfiguring leaves them untouched.
    /// </summary>
    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) :base (options){}


    public DbSet<User> Users { get; set; }
    public DbSet<Token> Tokens { get; set; }
    public DbSet<Customer> Customers { get; set; }
    public DbSet<FinancialAccount> FinancialAccounts { get; set; }
    public DbSet<FinancialDetail> FinancialDetails { get; set; }
    public DbSet<Product> Products { get; set; }
    public DbSet<MachineType> MachineTypes { get; set; }
    public DbSet<Machin> Machines { get; set; }
    public DbSet<Tozin> Tozins { get; set; }
    public DbSet<Empty> Empties { get; set; }
    public DbSet<Full> Fulls { get; set; }
    public DbSet<FullSpecial> FullSpecials { get; set; }
    public DbSet<Beton> Betons { get; set; }
    public DbSet<Sms> Sms { get; set; }
    public DbSet<SmsTemplate> SmsTemplates { get; set; }
    public DbSet<MyConfig> MyConfigs { get; set; }
    public DbSet<Report> Reports{ get; set; }
    public DbSet<MyLog> MyLogs { get; set; }





    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // This skips the fallback whenever options already arrived through the constructor, such
        // as from ApplicationDbContextFactory.
        if (!optionsBuilder.IsConfigured)
        {
            var connectionString = AppConfiguration.GetConnectionString();
            // ServerVersion.AutoDetect opens a connection to read the server version, so the
            // database must be reachable whenever a context configures itself here.
            optionsBuilder.UseMySql(connectionString, ServerVersion.AutoDetect(connectionString));
            
        }
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // This applies utf8mb4 model-wide so non-ASCII text, like the seeded names, is stored
        // without loss.
        modelBuilder.UseCollation("utf8mb4_unicode_ci").HasCharSet("utf8mb4");
        
        // GetMethod looks up the exact DateTime overload. If MiladiToShamsi is renamed or its
        // parameters change, it returns null and model building fails.
        modelBuilder.HasDbFunction(typeof(ApplicationDbContext).GetMethod(nameof(MiladiToShamsi), 
                [typeof(DateTime)])!)
        .HasName("pdate");


        // No OnDelete is given, so EF's default delete behaviour applies to a user's tokens.
        modelBuilder.Entity<User>()
            .HasMany(u => u.Tokens) 
            .WithOne(t => t.User) 
            .HasForeignKey(t => t.UserId);


       
        // The property is configured by name. The column default takes the server's clock on
        // insert, and datetime(0) keeps whole seconds only.
        modelBuilder.Entity<User>().Property<DateTime>("CreatedAt")
       .HasDefaultValueSql("CURRENT_TIMESTAMP").HasColumnType("datetime(0)");


        // Marked as generated on add and update, so EF does not send this value in inserts or
        // updates and reads back what the database holds.
        modelBuilder.Entity<User>().Property<DateTime>("UpdatedAt")
       .HasDefaultValueSql("CURRENT_TIMESTAMP").HasColumnType("datetime(0)").ValueGeneratedOnAddOrUpdate();







        // HasData needs constant values, so the UId is a fixed Guid rather than a new one. A fresh
        // Guid would change the seed in every migration. Id 1 is also the UserId of the seeded
        // MyConfig row.
        modelBuilder.Entity<User>().HasData(new User
        {
            Id = 1,
            UId = Guid.Parse("47ba032a-2076-4f00-a463-af410914c275"),
            Name = "اپراتور باسکول",
            Password = "$2a$11$GYHJSgtvFuD.VUVTmSLOi.b3cwSsbzvGZNTSPzp2XUqw2s5OG41oa", // رمز عبور ذخیره شده به صورت هش شده
            UserName = "123"
        });

        // CreatedAt is a mapped property on Token, not a by-name property like those on User.
        modelBuilder.Entity<Token>().Property(t => t.CreatedAt)
            .HasDefaultValueSql("CURRENT_TIMESTAMP").HasColumnType("datetime(0)");





        // Deleting a user also deletes that user's financial accounts.
        modelBuilder.Entity<FinancialAccount>()
          .HasOne(fd => fd.User)
          .WithMany(u => u.FinancialAccounts)
          .HasForeignKey(fd => fd.UserId)
          .OnDelete(DeleteBehavior.Cascade);




        // Ids 1 to 6 are fixed so migrations can track each seeded account. Changing an Id makes
        // the next migration delete one row and insert another.
        modelBuilder.Entity<FinancialAccount>().HasData(

               new FinancialAccount
               {
                   Id = 1,
                   Name = "فروش",
                   AccountType = FinancialAccountType.BankCash
               },
          new FinancialAccount
          {
              Id = 2,
              Name = "خرید",
              AccountType = FinancialAccountType.BankCash
          },
          new FinancialAccount
          {
              Id = 3,
              Name = "صندوق",
              AccountType = FinancialAccountType.CashBox
          },
             new FinancialAccount
             {
                 Id = 4,
                 Name = "سرمایه",
                 AccountType = FinancialAccountType.BankCash
             },
                 new FinancialAccount
                 {
                     Id = 5,
                     Name = "افتتاحیه",
                     AccountType = FinancialAccountType.BankCash
                 }, new FinancialAccount
                 {
                     Id = 6,
                     Name = "انتقال (CashLess)",
                     AccountType = FinancialAccountType.TransferCashless
                 }




           );

        modelBuilder.Entity<FinancialDetail>()
            .Property(f=>f.UpdatedAt).HasDefaultValueSql("CURRENT_TIMESTAMP").HasColumnType("datetime(0)").ValueGeneratedOnAddOrUpdate();


        // Deleting a user cascades to that user's financial details.
        modelBuilder.Entity<FinancialDetail>()
             .HasOne(fd => fd.User)
             .WithMany(u => u.FinancialDetails)
             .HasForeignKey(fd => fd.UserId)
             .OnDelete(DeleteBehavior.Cascade);


        // WithMany() has no collection on FinancialAccount. Restrict blocks deleting an account
        // while any detail still references it.
        modelBuilder.Entity<FinancialDetail>()
          .HasOne(fd => fd.financialAccount)
          .WithMany()
          .HasForeignKey(fd => fd.FinancialAccountId)
          .OnDelete(DeleteBehavior.Restrict);


        modelBuilder.Entity<Product>().Property<DateTime>("CreatedAt")
            .HasDefaultValueSql("CURRENT_TIMESTAMP").HasColumnType("datetime(0)");


        modelBuilder.Entity<Product>().Property<DateTime>("UpdatedAt")
            .HasDefaultValueSql("CURRENT_TIMESTAMP").HasColumnType("datetime(0)").ValueGeneratedOnAddOrUpdate();


        modelBuilder.Entity<MachineType>().Property<DateTime>("CreatedAt")
            .HasDefaultValueSql("CURRENT_TIMESTAMP").HasColumnType("datetime(0)");


        modelBuilder.Entity<MachineType>().Property<DateTime>("UpdatedAt")
            .HasDefaultValueSql("CURRENT_TIMESTAMP").HasColumnType("datetime(0)").ValueGeneratedOnAddOrUpdate();





        // Each machine type has a fixed Id, UId and Code so the seed stays identical between
        // migrations.
        modelBuilder.Entity<MachineType>().HasData(
            new MachineType { Id = 1, UId = Guid.Parse("15752669-fe44-4f38-8204-70414b0f615e"), Name = "وانت بار", Code = "1" },
            new MachineType { Id = 2, UId = Guid.Parse("9311ccf0-7806-4ba9-baf5-b26af38b80c2"), Name = "نیسان", Code = "2" },
            new MachineType { Id = 3, UId = Guid.Parse("f6bda987-b264-4271-be59-550de737d9b2"), Name = "خاور", Code = "3" },
            new MachineType { Id = 4, UId = Guid.Parse("cec7cd87-994f-4a5b-8224-b2ae6a694fad"), Name = "تک", Code = "4" },
            new MachineType { Id = 5, UId = Guid.Parse("dc7eae71-f36e-40fa-aaa6-3dac644eadba"), Name = "جفت", Code = "5" },
            new MachineType { Id = 6, UId = Guid.Parse("bf184442-acb8-4120-8ebe-e936ff87ebb5"), Name = "تریلی", Code = "6" },
            new MachineType { Id = 7, UId = Guid.Parse("9afe9b59-a3e7-44ad-856c-e71f9ed8912a"), Name = "تراکتور", Code = "7" }
        );

        modelBuilder.Entity<Machin>().Property<DateTime>("CreatedAt")
            .HasDefaultValueSql("CURRENT_TIMESTAMP").HasColumnType("datetime(0)");



        modelBuilder.Entity<Machin>().Property<DateTime>("UpdatedAt")
            .HasDefaultValueSql("CURRENT_TIMESTAMP").HasColumnType("datetime(0)").ValueGeneratedOnAddOrUpdate();




        // Restrict stops a machine type from being deleted while machines still use it.
        modelBuilder.Entity<Machin>(entity =>
        {
           
            entity.HasOne(m => m.MachineType)
                  .WithMany(mt => mt.Machin)
                  .HasForeignKey(m => m.MachineTypeId)
                  .OnDelete(DeleteBehavior.Restrict); 
        });

   
        modelBuilder.Entity<Customer>().Property<DateTime>("CreatedAt")
            .HasDefaultValueSql("CURRENT_TIMESTAMP").HasColumnType("datetime(0)");




        // UpdatedAt is marked as generated on update only, unlike the OnAddOrUpdate setting used
        // for User, Product, MachineType and Machin.
        modelBuilder.Entity<Customer>().Property<DateTime>("UpdatedAt")
            .HasDefaultValueSql("CURRENT_TIMESTAMP").HasColumnType("datetime(0)").ValueGeneratedOnUpdate();


        // A user or machine with weighings cannot be deleted, because each of these Tozin links
        // uses Restrict.
        modelBuilder.Entity<Tozin>()
           .HasOne(t => t.User)
           .WithMany(u => u.Tozins)
           .HasForeignKey(t => t.UserId)
           .OnDelete(DeleteBehavior.Restrict); 


        modelBuilder.Entity<Tozin>()
          .HasOne(t => t.Machin)
          .WithMany(u => u.Tozins)
          .HasForeignKey(t => t.MachinId)
          .OnDelete(DeleteBehavior.Restrict);


        // Empty has no navigation back to Tozin, so WithMany() is called without a collection.
        modelBuilder.Entity<Tozin>()
         .HasOne(t => t.Empty)
         .WithMany() 
         .HasForeignKey(t => t.EmptyId)
         .OnDelete(DeleteBehavior.Restrict);


        modelBuilder.Entity<MyConfig>()
          .HasOne(t => t.User)
          .WithMany(u => u.MyConfigs)
          .HasForeignKey(t => t.UserId)
          .OnDelete(DeleteBehavior.Restrict);


        // MyPermission is serialised when the model is built. Any change to its serialised shape
        // changes the seeded ValueJson and shows up as a data change in the next migration.
        MyPermission myPermission = new MyPermission(true);

        var valueJson = System.Text.Json.JsonSerializer.Serialize(myPermission);

        // The seeded config row belongs to seeded user 1 and is stored under TypeConfig
        // "Permission".
        modelBuilder.Entity<MyConfig>()
            .HasData(new MyConfig
            {
                Id = 1,
                UserId = 1,
                ValueJson = valueJson,
                TypeConfig="Permission"
            });



        modelBuilder.Entity<Report>().Property<DateTime>("CreatedAt")
            .HasDefaultValueSql("CURRENT_TIMESTAMP").HasColumnType("datetime(0)");

        // As with Customer, UpdatedAt here is marked as generated on update only.
        modelBuilder.Entity<Report>().Property<DateTime>("UpdatedAt")
            .HasDefaultValueSql("CURRENT_TIMESTAMP").HasColumnType("datetime(0)").ValueGeneratedOnUpdate();
    }
    /// <summary>
    /// This method only has meaning inside LINQ queries, where EF translates each call into the
    /// database function pdate through the mapping in OnModelCreating.
    /// </summary>
    public static string MiladiToShamsi(DateTime date)
    {
        // A direct call in .NET code, outside a translated query, ends here with
        // NotSupportedException.
        throw new NotSupportedException(); 
    }
}
