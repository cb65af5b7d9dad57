/*
 * Creates the whole MySQL schema in one step and removes it again. Up sets the database character
 * set, then creates eighteen tables. Tables that other tables point at are created before the
 * tables whose foreign keys reference them, and Tozins comes last because it references nine
 * tables. After the tables come the seed rows, then the indexes, and finally the pdate SQL
 * function. Down drops pdate and then drops each table only after every table referencing it is
 * gone. Neither method keeps state between calls; each only records schema operations on the
 * builder it is given.
 */
using System;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace TozinProject.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Sets the database default character set first, so tables and text columns created
            // below start from utf8mb4. Each table and text column also states its charset and
            // collation explicitly, which keeps them fixed even where the server default differs.
            migrationBuilder.AlterDatabase()
                .Annotation("MySql:CharSet", "utf8mb4");

            // Customers has no foreign keys, so it can be created before Betons, Fulls and
            // FullSpecials, which all point at its Id. Name is varchar(255) rather than longtext
            // because the unique index IX_Customers_Name is built on it later, and MySQL cannot
            // index a text column by its full value. Credit and Remain are decimal(18,0), so MySQL
            // rounds away any fraction when storing: a Remain of 1250.6 is kept as 1251.
            migrationBuilder.CreateTable(
                name: "Customers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    Name = table.Column<string>(type: "varchar(255)", nullable: false, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Mobile = table.Column<string>(type: "varchar(20)", maxLength: 20, nullable: true, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Phone = table.Column<string>(type: "varchar(20)", maxLength: 20, nullable: true, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Phone2 = table.Column<string>(type: "varchar(20)", maxLength: 20, nullable: true, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Fax = table.Column<string>(type: "varchar(20)", maxLength: 20, nullable: true, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Address = table.Column<string>(type: "varchar(500)", maxLength: 500, nullable: true, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Credit = table.Column<decimal>(type: "decimal(18,0)", nullable: false),
                    CustomerCode = table.Column<string>(type: "varchar(20)", maxLength: 20, nullable: true, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    UId = table.Column<Guid>(type: "char(36)", nullable: false, collation: "ascii_general_ci"),
                    Remain = table.Column<decimal>(type: "decimal(18,0)", nullable: false),
                    CustomerStatus = table.Column<int>(type: "int", nullable: false),
                    NationalCode = table.Column<string>(type: "varchar(20)", maxLength: 20, nullable: false, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    SyncedAt = table.Column<DateTime>(type: "datetime(0)", nullable: true, comment: "زمان ارسال به سرور"),
                    ExtraCode = table.Column<string>(type: "varchar(30)", maxLength: 30, nullable: false, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    CustomerType = table.Column<int>(type: "int", nullable: false, comment: "نوع طرف حساب"),
                    IsSendSms = table.Column<bool>(type: "tinyint(1)", nullable: true),
                    BankCardNumber = table.Column<string>(type: "longtext", nullable: true, comment: "شماره کارت بانکی", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    CreatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, defaultValueSql: "CURRENT_TIMESTAMP"),
                    UpdatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, defaultValueSql: "CURRENT_TIMESTAMP")
                },
                constraints: table =>
                {
                    // The identity Id is the only key here. UId, CustomerCode and NationalCode
                    // carry no unique constraint, so the database itself accepts repeated values
                    // in them. CreatedAt and UpdatedAt only get CURRENT_TIMESTAMP as a default, so
                    // UpdatedAt keeps the insert time unless the application writes it.
                    table.PrimaryKey("PK_Customers", x => x.Id);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // Empties gives CreatedAt no database default, so each insert must carry a value.
            // Weight is decimal(9,3): its largest value is 999999.999, and a weight sent with four
            // decimals, such as 12.3456, is stored as 12.346. SyncedAt, like in every table here
            // that has it, is nullable. Being datetime(0), it is rounded to whole seconds.
            migrationBuilder.CreateTable(
                name: "Empties",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    EmptyRow = table.Column<int>(type: "int", nullable: false, comment: "ردیف توزین خالی"),
                    Weight = table.Column<decimal>(type: "decimal(9,3)", nullable: false),
                    Driver = table.Column<string>(type: "longtext", nullable: true, comment: "نام راننده ماشین خالی", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Price = table.Column<decimal>(type: "decimal(13,2)", nullable: false, comment: "مبلغ حق توزین خالی"),
                    Oft = table.Column<decimal>(type: "decimal(8,2)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false),
                    SyncedAt = table.Column<DateTime>(type: "datetime(0)", nullable: true, comment: "زمان ارسال به سرور"),
                    UpdatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: true)
                },
                constraints: table =>
                {
                    // Tozins refers to this table through EmptyId with Restrict, so an Empties row
                    // cannot be deleted while any Tozins row points at it.
                    table.PrimaryKey("PK_Empties", x => x.Id);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // Machines rows must point at a row here, and seven rows are seeded further down with
            // Ids 1 to 7. MinBetonVolume is decimal(3,1), so its largest value is 99.9: a larger
            // value is rejected in strict SQL mode and clipped to 99.9 otherwise. SyncedAt is
            // datetime(6) here and keeps microseconds, while CreatedAt and UpdatedAt keep whole
            // seconds only.
            migrationBuilder.CreateTable(
                name: "MachineTypes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    Name = table.Column<string>(type: "varchar(100)", maxLength: 100, nullable: false, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    UId = table.Column<Guid>(type: "char(36)", nullable: false, collation: "ascii_general_ci"),
                    Price = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    SecondaryPrice = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    MaxEmptyWeight = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    MaxFullWeight = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    MinBetonVolume = table.Column<decimal>(type: "decimal(3,1)", nullable: false),
                    Code = table.Column<string>(type: "varchar(10)", maxLength: 10, nullable: true, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    SyncedAt = table.Column<DateTime>(type: "datetime(6)", nullable: true, comment: "زمان ارسال به سرور"),
                    CreatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, defaultValueSql: "CURRENT_TIMESTAMP"),
                    UpdatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, defaultValueSql: "CURRENT_TIMESTAMP")
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.ComputedColumn)
                },
                constraints: table =>
                {
                    // UpdatedAt above pairs a CURRENT_TIMESTAMP default with the ComputedColumn
                    // strategy. The MySQL provider turns that pair into ON UPDATE
                    // CURRENT_TIMESTAMP, so the database refreshes the column whenever an UPDATE
                    // changes any value in the row. Customers and Reports set only the default, so
                    // their UpdatedAt stays at the insert time unless the application writes it.
                    table.PrimaryKey("PK_MachineTypes", x => x.Id);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // MyLogs has no foreign keys. UserId and RecordId are plain integers, so the database
            // does not check that they exist, and log rows stay when the user or record they name
            // is deleted. TableName and Action are stored as integers, not text. CreatedAt has no
            // default, so each insert supplies it, and as datetime(6) it keeps microseconds.
            migrationBuilder.CreateTable(
                name: "MyLogs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    TableName = table.Column<int>(type: "int", nullable: false),
                    RecordId = table.Column<int>(type: "int", nullable: true),
                    Action = table.Column<int>(type: "int", nullable: false),
                    Data = table.Column<string>(type: "longtext", nullable: true, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    UserId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime(6)", nullable: false)
                },
                constraints: table =>
                {
                    // No index beyond this primary key is created for MyLogs, so filtering by
                    // UserId, TableName or RecordId reads the whole table.
                    table.PrimaryKey("PK_MyLogs", x => x.Id);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // Name is required and limited to 100 characters, and the unique index
            // IX_Products_Name is added on it later. Fulls and FullSpecials point at Id.
            // ProductCode and ExtraCode are optional and have no uniqueness rule.
            migrationBuilder.CreateTable(
                name: "Products",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    Name = table.Column<string>(type: "varchar(100)", maxLength: 100, nullable: false, comment: "نام کالا", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Price = table.Column<decimal>(type: "decimal(18,2)", nullable: false, comment: "قیمت کالا"),
                    UId = table.Column<Guid>(type: "char(36)", nullable: false, collation: "ascii_general_ci"),
                    ProductCode = table.Column<string>(type: "varchar(20)", maxLength: 20, nullable: true, comment: "کد کالا", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    ProductStatus = table.Column<int>(type: "int", nullable: false, comment: "وضعیت کالا"),
                    SyncedAt = table.Column<DateTime>(type: "datetime(6)", nullable: true, comment: "زمان ارسال به سرور"),
                    ExtraCode = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: true, comment: "کد اضافی برای ارتباط با سیستم های دیگر", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    CreatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, defaultValueSql: "CURRENT_TIMESTAMP"),
                    UpdatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, defaultValueSql: "CURRENT_TIMESTAMP")
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.ComputedColumn)
                },
                constraints: table =>
                {
                    // Deleting a product cascades to its FullSpecials rows. A product still
                    // referenced from Fulls cannot be deleted, because that foreign key uses the
                    // default NO ACTION rule.
                    table.PrimaryKey("PK_Products", x => x.Id);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // Reports is keyed by a Guid stored as 36 ASCII characters with no identity strategy,
            // so the inserting code must give each row its Id. Tozins.ReportId uses the same
            // char(36) type and collation so that the foreign key can match it. SqlQuery is free
            // text whose contents the database does not check.
            migrationBuilder.CreateTable(
                name: "Reports",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "char(36)", nullable: false, collation: "ascii_general_ci"),
                    Name = table.Column<string>(type: "longtext", nullable: false, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    FileName = table.Column<string>(type: "longtext", nullable: false, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    GroupName = table.Column<int>(type: "int", nullable: false, comment: "گروه گزارش"),
                    ShowPrintPreview = table.Column<bool>(type: "tinyint(1)", nullable: false),
                    IsReciept = table.Column<bool>(type: "tinyint(1)", nullable: false),
                    Sequence = table.Column<int>(type: "int", nullable: false, comment: "ترتیب"),
                    ReportRow = table.Column<int>(type: "int", nullable: false),
                    Inspection = table.Column<bool>(type: "tinyint(1)", nullable: false, comment: "بازرسی"),
                    SyncedAt = table.Column<DateTime>(type: "datetime(6)", nullable: true, comment: "زمان ارسال به سرور"),
                    SqlQuery = table.Column<string>(type: "longtext", nullable: true, comment: "کوئری های اضافی که در یک جسون قرار میگیرند", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    CreatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, defaultValueSql: "CURRENT_TIMESTAMP"),
                    UpdatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, defaultValueSql: "CURRENT_TIMESTAMP")
                },
                constraints: table =>
                {
                    // Tozins points here with the default NO ACTION rule, so a report used by any
                    // Tozins row cannot be removed.
                    table.PrimaryKey("PK_Reports", x => x.Id);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // Sms rows carry the message text, the target number, an optional pattern code and
            // optional parameter text. SmsStatus is a plain integer whose codes are described only
            // in the column comment. Cost is decimal(10,3) and may be NULL. SyncedAt and SentAt
            // are separate nullable times, both rounded to whole seconds.
            migrationBuilder.CreateTable(
                name: "Sms",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false, comment: "ای دی جدول")
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    SmsMessage = table.Column<string>(type: "longtext", nullable: false, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    PhoneNumber = table.Column<string>(type: "longtext", nullable: false, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    JsonParams = table.Column<string>(type: "longtext", nullable: true, comment: "ارایه ای از پارامتر های پیامک", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    SyncedAt = table.Column<DateTime>(type: "datetime(0)", nullable: true, comment: "زمان ارسال به سرور"),
                    SentAt = table.Column<DateTime>(type: "datetime(0)", nullable: true, comment: "زمان ارسال به سرور پیامک"),
                    SmsStatus = table.Column<int>(type: "int", nullable: false, comment: "صفر هنوز به پنل پیامکی تحویل داده نشده یک تحویل داده شده دو از زمان ثبت پیامک بیش از 30 دقیقه گذشته و از مدار خارج شده سه با خطا مواجه شده مثل شبکه قطع بوده با شارژ پولی"),
                    ResponseProvider = table.Column<string>(type: "longtext", nullable: true, comment: "پاسخ سرور پنل پیامکی", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    PatternCode = table.Column<string>(type: "longtext", nullable: true, comment: "کد پترن که پیامک می خواد ارسال بشه", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Cost = table.Column<decimal>(type: "decimal(10,3)", nullable: true, comment: "هزینه پیامک"),
                    CreatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, comment: "تاریخ ثبت رکورد")
                },
                constraints: table =>
                {
                    // Tozins.SmsId links to this key with NO ACTION, so an Sms row referenced by
                    // any Tozins row cannot be deleted.
                    table.PrimaryKey("PK_Sms", x => x.Id);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // The key column is named SmsId, but it is this table's own auto-increment identity,
            // not a reference. No foreign key ties it to Sms.Id, so equal numbers in the two
            // tables mean nothing to the database. Category is a nullable integer, and the
            // template code, parameters and full text are free text.
            migrationBuilder.CreateTable(
                name: "SmsTemplates",
                columns: table => new
                {
                    SmsId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    TemplateName = table.Column<string>(type: "longtext", nullable: false, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    TemplateCode = table.Column<string>(type: "longtext", nullable: true, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    TemplateStatus = table.Column<int>(type: "int", nullable: false, comment: "وضعیت قالب"),
                    Category = table.Column<int>(type: "int", nullable: true, comment: "یک خالی دو پر سه پرویژه چهار بتن"),
                    TemplateParameter = table.Column<string>(type: "longtext", nullable: true, comment: "محتوای کانفیک جیسون", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    FullContentMessageText = table.Column<string>(type: "longtext", nullable: true, comment: "محتوای کامل", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4")
                },
                constraints: table =>
                {
                    // The primary key is declared on SmsId because this table has no Id column.
                    table.PrimaryKey("PK_SmsTemplates", x => x.SmsId);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // Users is created before every table that points at it: FinancialAccounts, MyConfigs,
            // Tokens, FinancialDetails and Tozins. UserName and Password are required and limited
            // to 100 characters. UserName has no unique index, so the database itself accepts two
            // rows with the same name. Role is free text and UserStatus an integer.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    UId = table.Column<Guid>(type: "char(36)", nullable: false, collation: "ascii_general_ci"),
                    Name = table.Column<string>(type: "varchar(100)", maxLength: 100, nullable: false, comment: "نام", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Mobile = table.Column<string>(type: "varchar(20)", maxLength: 20, nullable: true, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Address = table.Column<string>(type: "varchar(500)", maxLength: 500, nullable: true, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    NationalCode = table.Column<string>(type: "varchar(20)", maxLength: 20, nullable: true, comment: "کد ملی", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    UserName = table.Column<string>(type: "varchar(100)", maxLength: 100, nullable: false, comment: "نام کاربری", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Password = table.Column<string>(type: "varchar(100)", maxLength: 100, nullable: false, comment: "رمز عبور", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    SyncedAt = table.Column<DateTime>(type: "datetime(6)", nullable: true, comment: "زمان ارسال به سرور"),
                    UserStatus = table.Column<int>(type: "int", nullable: false, comment: "وضعیت کاربر - یک فعال صفر غیر فعال"),
                    Role = table.Column<string>(type: "longtext", nullable: false, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    CreatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, defaultValueSql: "CURRENT_TIMESTAMP"),
                    UpdatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, defaultValueSql: "CURRENT_TIMESTAMP")
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.ComputedColumn)
                },
                constraints: table =>
                {
                    // Deleting a user cascades to that user's Tokens, FinancialAccounts and
                    // FinancialDetails rows. The delete is refused while any MyConfigs or Tozins
                    // row names the user, because those keys use Restrict. The seeded user 1
                    // therefore cannot be deleted while the seeded config row 1 points at it.
                    table.PrimaryKey("PK_Users", x => x.Id);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // Each Betons row belongs to exactly one customer through the required CustomerId. The
            // mix quantities are integers. Metraj is a required decimal(5,2), so its largest value
            // is 999.99. Penalty, DriverTip and BetonFee are optional decimal(13,0) and keep whole
            // numbers only. CreatedAt has no database default, so each insert supplies it.
            migrationBuilder.CreateTable(
                name: "Betons",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    Slamp = table.Column<int>(type: "int", nullable: false, comment: "اسلامپ بتن"),
                    WeightMakhsoos = table.Column<decimal>(type: "decimal(13,2)", nullable: false, comment: "وزن مخصوص"),
                    Ayar = table.Column<int>(type: "int", nullable: false, comment: "عیار بتن"),
                    Ciment = table.Column<int>(type: "int", nullable: false, comment: "مقدار سیمان"),
                    Shen = table.Column<int>(type: "int", nullable: false, comment: "مقدار شن"),
                    Maseh = table.Column<int>(type: "int", nullable: false, comment: "مقدار ماسه"),
                    Water = table.Column<int>(type: "int", nullable: false, comment: "مقدار آب"),
                    Afzoodani = table.Column<int>(type: "int", nullable: false, comment: "مقدار مواد افزودنی"),
                    CimentFactory = table.Column<string>(type: "longtext", nullable: true, comment: "کارخانه سیمان", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    ShenFactory = table.Column<string>(type: "longtext", nullable: true, comment: "کارخانه شن", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    MasehFactory = table.Column<string>(type: "longtext", nullable: true, comment: "کارخانه ماسه", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    BetonRow = table.Column<int>(type: "int", nullable: false, comment: "ردیف بتن"),
                    Weight = table.Column<decimal>(type: "decimal(10,3)", nullable: false, comment: "وزن پر ماشین"),
                    Driver = table.Column<string>(type: "longtext", nullable: true, comment: "نام راننده", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Pomp = table.Column<string>(type: "longtext", nullable: true, comment: "پمپ یا روش تخلیه", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    TakhliehAddress = table.Column<string>(type: "longtext", nullable: true, comment: "آدرس تخلیه", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    BetonType = table.Column<string>(type: "longtext", nullable: true, comment: "نوع بتن", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    SefareshType = table.Column<string>(type: "longtext", nullable: true, comment: "نوع سفارش", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    SharayetMohiti = table.Column<string>(type: "longtext", nullable: true, comment: "شرایط محیطی", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    RadehMoghavemati = table.Column<string>(type: "longtext", nullable: true, comment: "رده مقاومتی بتن", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    MahalBetonRizi = table.Column<string>(type: "longtext", nullable: true, comment: "محل بتن ریزی", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    CimentType = table.Column<string>(type: "longtext", nullable: true, comment: "نوع سیمان", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Temperature = table.Column<string>(type: "longtext", nullable: true, comment: "دما", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    CountRotation = table.Column<int>(type: "int", nullable: true, comment: "تعداد دوران"),
                    Delay = table.Column<int>(type: "int", nullable: true, comment: "تاخیر میکسر به دقیقه"),
                    Penalty = table.Column<decimal>(type: "decimal(13,0)", nullable: true, comment: "جریمه میکسر"),
                    DriverTip = table.Column<decimal>(type: "decimal(13,0)", nullable: true, comment: "انعام راننده"),
                    Transport = table.Column<decimal>(type: "decimal(5,2)", nullable: true, comment: "مقدار ترانسپورت - حمل"),
                    BetonFee = table.Column<decimal>(type: "decimal(13,0)", nullable: true, comment: "قیمت بتن"),
                    Metraj = table.Column<decimal>(type: "decimal(5,2)", nullable: false, comment: "متراژ متر مکعب بتن"),
                    CreatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, comment: "تاریخ ثبت رکورد"),
                    SyncedAt = table.Column<DateTime>(type: "datetime(0)", nullable: true, comment: "زمان ارسال به سرور"),
                    UpdatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: true, comment: "تاریخ ویرایش رکورد")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Betons", x => x.Id);
                    // Cascade means deleting a customer deletes its Betons rows in the same
                    // statement. If any of those rows is still referenced from Tozins.BetonId,
                    // that NO ACTION key makes the whole customer delete fail, and nothing is
                    // removed. For example, a customer with two Betons rows, one of them used by a
                    // Tozins row, cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Betons_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // Each machine must name a MachineTypeId, and Number is required free text.
            // Tozins.MachinId refers to this table with Restrict.
            migrationBuilder.CreateTable(
                name: "Machines",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    Number = table.Column<string>(type: "longtext", nullable: false, comment: "پلاک ماشین", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Driver = table.Column<string>(type: "longtext", nullable: true, comment: "نام راننده", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    UId = table.Column<Guid>(type: "char(36)", nullable: false, collation: "ascii_general_ci"),
                    MachineTypeId = table.Column<int>(type: "int", nullable: false),
                    SyncedAt = table.Column<DateTime>(type: "datetime(6)", nullable: true, comment: "زمان ارسال به سرور"),
                    CreatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, defaultValueSql: "CURRENT_TIMESTAMP"),
                    UpdatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, defaultValueSql: "CURRENT_TIMESTAMP")
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.ComputedColumn)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Machines", x => x.Id);
                    // Restrict means a machine type cannot be deleted while any machine uses it.
                    // Removing seeded type 3, for instance, first requires moving or deleting
                    // every machine of that type.
                    table.ForeignKey(
                        name: "FK_Machines_MachineTypes_MachineTypeId",
                        column: x => x.MachineTypeId,
                        principalTable: "MachineTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // Unlike FullSpecials, both CustomerId and ProductId are nullable here, so a Fulls row
            // may name neither, but any value that is set must match an existing row. Weight is
            // decimal(9,3) and Price decimal(13,2). TakhliehAddress is capped at 1000 characters,
            // and CreatedAt has no database default.
            migrationBuilder.CreateTable(
                name: "Fulls",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    FullRow = table.Column<int>(type: "int", nullable: false, comment: "ردیف توزین پر"),
                    Weight = table.Column<decimal>(type: "decimal(9,3)", nullable: false, comment: "وزن پر ماشین"),
                    ProductId = table.Column<int>(type: "int", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: true),
                    Driver = table.Column<string>(type: "longtext", nullable: true, comment: "نام راننده ماشین پر", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Price = table.Column<decimal>(type: "decimal(13,2)", nullable: false, comment: "حق توزین پر"),
                    TakhliehAddress = table.Column<string>(type: "varchar(1000)", maxLength: 1000, nullable: true, comment: "آدرس تخلیه", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    CreatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false),
                    SyncedAt = table.Column<DateTime>(type: "datetime(0)", nullable: true, comment: "زمان ارسال به سرور"),
                    UpdatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Fulls", x => x.Id);
                    // No onDelete is given, so this key takes NO ACTION, which MySQL enforces like
                    // Restrict. A customer referenced by any Fulls row cannot be deleted, and the
                    // reference is not set to NULL either.
                    table.ForeignKey(
                        name: "FK_Fulls_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id");
                    // The same rule holds for products: a product referenced by any Fulls row
                    // cannot be deleted while that row exists.
                    table.ForeignKey(
                        name: "FK_Fulls_Products_ProductId",
                        column: x => x.ProductId,
                        principalTable: "Products",
                        principalColumn: "Id");
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // FullSpecials requires a customer, a product and a driver. It keeps separate money
            // parts, Fee, Tax, VATAmount, Tariff, Transport and DiscountAmount, each as
            // decimal(13,2). The database stores these side by side and computes no total from
            // them. InOut is an integer, and UseTransportInFinancialDetail is a boolean stored as
            // tinyint(1).
            migrationBuilder.CreateTable(
                name: "FullSpecials",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    Weight = table.Column<decimal>(type: "decimal(9,3)", nullable: false, comment: "وزن پر ماشین"),
                    ProductId = table.Column<int>(type: "int", nullable: false),
                    Fee = table.Column<decimal>(type: "decimal(13,2)", nullable: false, comment: "فی کالا"),
                    Tax = table.Column<decimal>(type: "decimal(13,2)", nullable: false, comment: "مالیات"),
                    VATAmount = table.Column<decimal>(type: "decimal(13,2)", nullable: false, comment: "ارزش افزوده"),
                    Tariff = table.Column<decimal>(type: "decimal(13,2)", nullable: false, comment: "حق توزین"),
                    Transport = table.Column<decimal>(type: "decimal(13,2)", nullable: false, comment: "هزینه حمل"),
                    DiscountAmount = table.Column<decimal>(type: "decimal(13,2)", nullable: false, comment: "تخفیف"),
                    TakhliehAddress = table.Column<string>(type: "longtext", nullable: true, comment: "آدرس تخلیه", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Driver = table.Column<string>(type: "longtext", nullable: false, comment: "نام راننده ماشین پر", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    FullSpecialRow = table.Column<int>(type: "int", nullable: false, comment: "ردیف توزین پر"),
                    InOut = table.Column<int>(type: "int", nullable: false, comment: "یک ماشین ورودی صفر خروجی"),
                    UseTransportInFinancialDetail = table.Column<bool>(type: "tinyint(1)", nullable: false, comment: "یک کرایه حمل در حساب اعمال می شود صفر اعمال نمی شود"),
                    CreatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, comment: "تاریخ ثبت رکورد"),
                    SyncedAt = table.Column<DateTime>(type: "datetime(0)", nullable: true, comment: "زمان ارسال به سرور"),
                    UpdatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: true, comment: "تاریخ ویرایش رکورد")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FullSpecials", x => x.Id);
                    // Cascade from Customers means deleting a customer deletes its FullSpecials
                    // rows. Tozins.FullSpecialId uses NO ACTION, so the delete fails if any of
                    // those rows is referenced from Tozins.
                    table.ForeignKey(
                        name: "FK_FullSpecials_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Product deletion cascades here too. A product delete can therefore pass this
                    // key yet still fail, either because of a Fulls row or because of a Tozins row
                    // pointing at one of the FullSpecials rows it would remove.
                    table.ForeignKey(
                        name: "FK_FullSpecials_Products_ProductId",
                        column: x => x.ProductId,
                        principalTable: "Products",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // An account may belong to a user or, with a NULL UserId, to none, and all six seeded
            // accounts have NULL here. Remain is decimal(18,2). The table has no CreatedAt or
            // UpdatedAt column, only SyncedAt.
            migrationBuilder.CreateTable(
                name: "FinancialAccounts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    Name = table.Column<string>(type: "varchar(200)", maxLength: 200, nullable: false, comment: "نام حساب", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    AccountType = table.Column<int>(type: "int", nullable: false),
                    UserId = table.Column<int>(type: "int", nullable: true),
                    Remain = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    SyncedAt = table.Column<DateTime>(type: "datetime(0)", nullable: true, comment: "زمان ارسال به سرور")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FinancialAccounts", x => x.Id);
                    // Cascade means deleting a user also deletes the accounts whose UserId is that
                    // user. Accounts with a NULL UserId, including the seeded ones, are not
                    // touched.
                    table.ForeignKey(
                        name: "FK_FinancialAccounts_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // Each row stores one configuration as JSON text under a TypeConfig name, and the
            // database does not check that the text is valid JSON. A NULL UserId is allowed and
            // leaves the row attached to no user.
            migrationBuilder.CreateTable(
                name: "MyConfigs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    UserId = table.Column<int>(type: "int", nullable: true, comment: "اگر نال باشه یعنی اطلاعات برای همه کاربران هست"),
                    TypeConfig = table.Column<string>(type: "longtext", nullable: false, comment: "نوع کانفیگ", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    ValueJson = table.Column<string>(type: "longtext", nullable: false, comment: "محتوای کانفیک جیسون", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MyConfigs", x => x.Id);
                    // Restrict means a user who still has config rows cannot be deleted; those
                    // rows must be removed or reassigned first.
                    table.ForeignKey(
                        name: "FK_MyConfigs_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // Each token row belongs to one user and carries its own Expiration, and nothing in
            // the schema removes expired rows. TokenValue is required longtext, and CreatedAt
            // defaults to the insert time.
            migrationBuilder.CreateTable(
                name: "Tokens",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    TokenValue = table.Column<string>(type: "longtext", nullable: false, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Expiration = table.Column<DateTime>(type: "datetime(6)", nullable: false),
                    UserId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false, defaultValueSql: "CURRENT_TIMESTAMP")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Tokens", x => x.Id);
                    // Cascade means deleting a user deletes all of that user's token rows in the
                    // same statement.
                    table.ForeignKey(
                        name: "FK_Tokens_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // Each detail row belongs to one financial account and may name a user. OppositeUId is
            // a Guid without a foreign key, so the database does not check what it names. Amount,
            // FinancialAccountRemain and OppositeRemain are decimal(18,2), and the database stores
            // the two remain values as given without deriving them from Amount. Comment is
            // required, up to 1000 characters. IsDeleted and GroupId have no default, so every
            // insert supplies them.
            migrationBuilder.CreateTable(
                name: "FinancialDetails",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    UId = table.Column<Guid>(type: "char(36)", nullable: false, collation: "ascii_general_ci"),
                    FinancialAccountId = table.Column<int>(type: "int", nullable: false),
                    OppositeUId = table.Column<Guid>(type: "char(36)", nullable: true, comment: "طرف مقابل", collation: "ascii_general_ci"),
                    Amount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    FinancialAccountRemain = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    OppositeRemain = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    Comment = table.Column<string>(type: "varchar(1000)", maxLength: 1000, nullable: false, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    DebitDescription = table.Column<string>(type: "varchar(500)", maxLength: 500, nullable: true, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    CreditDescription = table.Column<string>(type: "varchar(500)", maxLength: 500, nullable: true, collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    CreatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: false),
                    UserId = table.Column<int>(type: "int", nullable: true),
                    GroupId = table.Column<int>(type: "int", nullable: false),
                    DailyRow = table.Column<int>(type: "int", nullable: false),
                    Metadata = table.Column<string>(type: "longtext", nullable: true, comment: "یک فیلد جسون هست که اطلاعاتی از قبیل چک درون ان ذخیره می شود", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    SyncedAt = table.Column<DateTime>(type: "datetime(0)", nullable: true, comment: "زمان ارسال به سرور"),
                    UpdatedAt = table.Column<DateTime>(type: "datetime(0)", nullable: true, defaultValueSql: "CURRENT_TIMESTAMP")
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.ComputedColumn),
                    IsDeleted = table.Column<bool>(type: "tinyint(1)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FinancialDetails", x => x.Id);
                    // Restrict means an account that still has detail rows cannot be deleted.
                    table.ForeignKey(
                        name: "FK_FinancialDetails_FinancialAccounts_FinancialAccountId",
                        column: x => x.FinancialAccountId,
                        principalTable: "FinancialAccounts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade means deleting a user deletes the detail rows whose UserId is that
                    // user, while rows with a NULL UserId stay. If a Tozins row points at one of
                    // those rows through FinancialDetailId, its NO ACTION key makes the user
                    // delete fail.
                    table.ForeignKey(
                        name: "FK_FinancialDetails_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // Tozins is created last because it references nine tables. Each row must name a
            // machine and a user. FullId, FullSpecialId, BetonId and EmptyId are all nullable, and
            // nothing in the schema requires exactly one of them to be set.
            // ReceiptFinancialDetailIds is free text with no foreign key, unlike the single
            // FinancialDetailId. IsDeleted has no default, so every insert supplies it.
            migrationBuilder.CreateTable(
                name: "Tozins",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    UId = table.Column<Guid>(type: "char(36)", nullable: false, collation: "ascii_general_ci"),
                    TozinRow = table.Column<int>(type: "int", nullable: false, comment: "ردیف توزین"),
                    FullId = table.Column<int>(type: "int", nullable: true),
                    FullSpecialId = table.Column<int>(type: "int", nullable: true),
                    BetonId = table.Column<int>(type: "int", nullable: true),
                    EmptyId = table.Column<int>(type: "int", nullable: true),
                    MachinId = table.Column<int>(type: "int", nullable: false),
                    Comment = table.Column<string>(type: "longtext", nullable: true, comment: "توضیحات", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Workshop = table.Column<string>(type: "longtext", nullable: true, comment: "نام کارگاه", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Indicator = table.Column<int>(type: "int", nullable: true, comment: "شماره نشاندهنده"),
                    ReportRow = table.Column<int>(type: "int", nullable: true, comment: "شماره ردیف قبض"),
                    ReportId = table.Column<Guid>(type: "char(36)", nullable: true, collation: "ascii_general_ci"),
                    UserId = table.Column<int>(type: "int", nullable: false),
                    SmsId = table.Column<int>(type: "int", nullable: true),
                    Inspection = table.Column<bool>(type: "tinyint(1)", nullable: true, comment: "ایا این توزین در حالت بازرسی هست یا نیست"),
                    FinancialDetailId = table.Column<int>(type: "int", nullable: true, comment: "ای دی سند مالی"),
                    ReceiptFinancialDetailIds = table.Column<string>(type: "longtext", nullable: true, comment: "ای دی های اسناد دریافت وجه از مشتری بابت این توزین", collation: "utf8mb4_unicode_ci")
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    SyncedAt = table.Column<DateTime>(type: "datetime(0)", nullable: true, comment: "زمان ارسال به سرور"),
                    TozinFormType = table.Column<int>(type: "int", nullable: true, comment: "نوع فرم زمانی که توزن انجام شده"),
                    IsDeleted = table.Column<bool>(type: "tinyint(1)", nullable: false, comment: "وضعیت حذف")
                },
                constraints: table =>
                {
                    // Tozins has no CreatedAt or UpdatedAt column; SyncedAt is its only time
                    // value.
                    table.PrimaryKey("PK_Tozins", x => x.Id);
                    // BetonId takes the default NO ACTION rule, so a referenced Betons row cannot
                    // be deleted, whether directly or through the cascade from Customers.
                    table.ForeignKey(
                        name: "FK_Tozins_Betons_BetonId",
                        column: x => x.BetonId,
                        principalTable: "Betons",
                        principalColumn: "Id");
                    // EmptyId states Restrict explicitly. In MySQL this refuses the delete the
                    // same way as the NO ACTION keys beside it.
                    table.ForeignKey(
                        name: "FK_Tozins_Empties_EmptyId",
                        column: x => x.EmptyId,
                        principalTable: "Empties",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A linked FinancialDetails row cannot be deleted while this reference exists,
                    // including through the cascade from Users.
                    table.ForeignKey(
                        name: "FK_Tozins_FinancialDetails_FinancialDetailId",
                        column: x => x.FinancialDetailId,
                        principalTable: "FinancialDetails",
                        principalColumn: "Id");
                    // A FullSpecials row referenced here survives neither a direct delete nor a
                    // cascade from Customers or Products; either attempt fails instead.
                    table.ForeignKey(
                        name: "FK_Tozins_FullSpecials_FullSpecialId",
                        column: x => x.FullSpecialId,
                        principalTable: "FullSpecials",
                        principalColumn: "Id");
                    // A Fulls row referenced here cannot be deleted, and NULL leaves the Tozins
                    // row without a Fulls row.
                    table.ForeignKey(
                        name: "FK_Tozins_Fulls_FullId",
                        column: x => x.FullId,
                        principalTable: "Fulls",
                        principalColumn: "Id");
                    // MachinId is required and uses Restrict, so a machine cannot be deleted while
                    // any Tozins row points at it, including a row whose IsDeleted flag is set.
                    table.ForeignKey(
                        name: "FK_Tozins_Machines_MachinId",
                        column: x => x.MachinId,
                        principalTable: "Machines",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // ReportId is a char(36) Guid matching Reports.Id, and NULL means the row
                    // names no report.
                    table.ForeignKey(
                        name: "FK_Tozins_Reports_ReportId",
                        column: x => x.ReportId,
                        principalTable: "Reports",
                        principalColumn: "Id");
                    // SmsId is optional; when it is set, the named Sms row cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Tozins_Sms_SmsId",
                        column: x => x.SmsId,
                        principalTable: "Sms",
                        principalColumn: "Id");
                    // Restrict means a user who recorded any Tozins row cannot be deleted. Because
                    // the whole statement then fails, the cascades from Users to Tokens,
                    // FinancialAccounts and FinancialDetails do not run either.
                    table.ForeignKey(
                        name: "FK_Tozins_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                })
                .Annotation("MySql:CharSet", "utf8mb4")
                .Annotation("Relational:Collation", "utf8mb4_unicode_ci");

            // Seeds six accounts with explicit Ids 1 to 6 and a zero Remain. MySQL accepts
            // explicit values in an identity column and moves its counter past them, so the next
            // account inserted without an Id gets 7. The AccountType integers are stored exactly
            // as given, and none of these rows refers to a user.
            migrationBuilder.InsertData(
                table: "FinancialAccounts",
                columns: new[] { "Id", "AccountType", "Name", "Remain", "SyncedAt", "UserId" },
                values: new object[,]
                {
                    { 1, 2, "فروش", 0m, null, null },
                    { 2, 2, "خرید", 0m, null, null },
                    { 3, 0, "صندوق", 0m, null, null },
                    { 4, 2, "سرمایه", 0m, null, null },
                    { 5, 2, "افتتاحیه", 0m, null, null },
                    { 6, 8, "انتقال (CashLess)", 0m, null, null }
                });

            // Seeds seven machine types with Ids 1 to 7, each with Code set to the same number as
            // text, "1" to "7", and all prices and limits at zero. CreatedAt and UpdatedAt are
            // left out, so their CURRENT_TIMESTAMP defaults fill them. The UIds are fixed in this
            // code, so every database built from this step gets the same UId for each type.
            migrationBuilder.InsertData(
                table: "MachineTypes",
                columns: new[] { "Id", "Code", "MaxEmptyWeight", "MaxFullWeight", "MinBetonVolume", "Name", "Price", "SecondaryPrice", "SyncedAt", "UId" },
                values: new object[,]
                {
                    { 1, "1", 0m, 0m, 0m, "وانت بار", 0m, 0m, null, new Guid("15752669-fe44-4f38-8204-70414b0f615e") },
                    { 2, "2", 0m, 0m, 0m, "نیسان", 0m, 0m, null, new Guid("9311ccf0-7806-4ba9-baf5-b26af38b80c2") },
                    { 3, "3", 0m, 0m, 0m, "خاور", 0m, 0m, null, new Guid("f6bda987-b264-4271-be59-550de737d9b2") },
                    { 4, "4", 0m, 0m, 0m, "تک", 0m, 0m, null, new Guid("cec7cd87-994f-4a5b-8224-b2ae6a694fad") },
                    { 5, "5", 0m, 0m, 0m, "جفت", 0m, 0m, null, new Guid("dc7eae71-f36e-40fa-aaa6-3dac644eadba") },
                    { 6, "6", 0m, 0m, 0m, "تریلی", 0m, 0m, null, new Guid("bf184442-acb8-4120-8ebe-e936ff87ebb5") },
                    { 7, "7", 0m, 0m, 0m, "تراکتور", 0m, 0m, null, new Guid("9afe9b59-a3e7-44ad-856c-e71f9ed8912a") }
                });

            // Inserts user 1 with Role "User" and UserStatus 1. The Password column receives the
            // string exactly as written in this call, since the database applies no transformation
            // to it. This insert must run before the MyConfigs insert, whose UserId 1 points at
            // this row.
            migrationBuilder.InsertData(
                table: "Users",
                columns: new[] { "Id", "Address", "Mobile", "Name", "NationalCode", "Password", "Role", "SyncedAt", "UId", "UserName", "UserStatus" },
                values: new object[] { 1, null, null, "اپراتور باسکول", null, "$2a$11$GYHJSgtvFuD.VUVTmSLOi.b3cwSsbzvGZNTSPzp2XUqw2s5OG41oa", "User", null, new Guid("47ba032a-2076-4f00-a463-af410914c275"), "123", 1 });

            // Seeds config row 1 of type Permission for user 1, holding a JSON object in which
            // every flag is true. It depends on user 1 from the previous step: run earlier, the
            // foreign key to Users would reject the row.
            migrationBuilder.InsertData(
                table: "MyConfigs",
                columns: new[] { "Id", "TypeConfig", "UserId", "ValueJson" },
                values: new object[] { 1, "Permission", 1, "{\"ChkManager\":true,\"ChkSeting\":true,\"ChkEmptyweightNew\":true,\"ChkEmptyweightEdit\":true,\"ChkEmptyweightDelete\":true,\"ChkEmptyweightReport\":true,\"ChkFullWeightNew\":true,\"ChkFullWeightEdit\":true,\"ChkFullWeightDelete\":true,\"ChkFullWeightReport\":true,\"ChkFullSpecialWeightNew\":true,\"ChkFullSpecialWeightEdit\":true,\"ChkFullSpecialWeightDelete\":true,\"ChkFullSpecialWeightReport\":true,\"ChkBetonNew\":true,\"ChkBetonEdit\":true,\"ChkBetonDelete\":true,\"ChkBetonReport\":true,\"ChkFinancialDetailNew\":true,\"ChkFinancialDetailEdit\":true,\"ChkFinancialDetailDelete\":true,\"ChkFinancialDetailReport\":true,\"ChkMachineTypeNew\":true,\"ChkMachineTypeEdit\":true,\"ChkMachineTypeDelete\":true,\"ChkCustomerNew\":true,\"ChkCustomerEdit\":true,\"ChkCustomerDelete\":true,\"ChkProductNew\":true,\"ChkProductEdit\":true,\"ChkProductDelete\":true}" });

            // The indexes come after the seed rows. Each non-unique index here covers one foreign
            // key column. InnoDB needs an index on every foreign key column, creates one itself
            // when the table is made, and drops that implicit index once a usable named index like
            // this one exists.
            migrationBuilder.CreateIndex(
                name: "IX_Betons_CustomerId",
                table: "Betons",
                column: "CustomerId");

            // Because this index is unique, a second customer with the same Name is rejected.
            // Comparison follows utf8mb4_unicode_ci, which ignores letter case and trailing
            // spaces, so 'abc', 'ABC' and 'abc ' all collide.
            migrationBuilder.CreateIndex(
                name: "IX_Customers_Name",
                table: "Customers",
                column: "Name",
                unique: true);

            // Supports finding a user's accounts and the cascade from Users. Every seeded account
            // has NULL here, and NULL values are stored in the index as well.
            migrationBuilder.CreateIndex(
                name: "IX_FinancialAccounts_UserId",
                table: "FinancialAccounts",
                column: "UserId");

            // Serves the Restrict check when an account is deleted, as well as queries that list
            // the detail rows of one account.
            migrationBuilder.CreateIndex(
                name: "IX_FinancialDetails_FinancialAccountId",
                table: "FinancialDetails",
                column: "FinancialAccountId");

            // Used when a user is deleted, because the cascade from Users looks up detail rows by
            // UserId.
            migrationBuilder.CreateIndex(
                name: "IX_FinancialDetails_UserId",
                table: "FinancialDetails",
                column: "UserId");

            // Fulls gets one index per nullable foreign key, and rows with NULL in the column are
            // kept in the index as well.
            migrationBuilder.CreateIndex(
                name: "IX_Fulls_CustomerId",
                table: "Fulls",
                column: "CustomerId");

            // Checked whenever a product is deleted, since the NO ACTION key must find any Fulls
            // row still naming it.
            migrationBuilder.CreateIndex(
                name: "IX_Fulls_ProductId",
                table: "Fulls",
                column: "ProductId");

            // Used by the cascade from Customers to find the FullSpecials rows to delete.
            migrationBuilder.CreateIndex(
                name: "IX_FullSpecials_CustomerId",
                table: "FullSpecials",
                column: "CustomerId");

            // Used by the cascade from Products in the same way as the customer index above.
            migrationBuilder.CreateIndex(
                name: "IX_FullSpecials_ProductId",
                table: "FullSpecials",
                column: "ProductId");

            // Checked by the Restrict rule when a machine type is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Machines_MachineTypeId",
                table: "Machines",
                column: "MachineTypeId");

            // Looked up by the Restrict check when a user is deleted, and when reading one user's
            // configuration rows.
            migrationBuilder.CreateIndex(
                name: "IX_MyConfigs_UserId",
                table: "MyConfigs",
                column: "UserId");

            // Unique in the same way as Customers.Name, under the same case-insensitive collation.
            // Since Name is required, every product needs a distinct name, so 'abc' and 'ABC'
            // cannot both exist.
            migrationBuilder.CreateIndex(
                name: "IX_Products_Name",
                table: "Products",
                column: "Name",
                unique: true);

            // Used by the cascade from Users and by lookups of one user's tokens.
            migrationBuilder.CreateIndex(
                name: "IX_Tokens_UserId",
                table: "Tokens",
                column: "UserId");

            // The nine Tozins indexes below match its nine foreign key columns one for one. Each
            // delete of a referenced row in another table probes the matching index to find the
            // Tozins rows that block it.
            migrationBuilder.CreateIndex(
                name: "IX_Tozins_BetonId",
                table: "Tozins",
                column: "BetonId");

            migrationBuilder.CreateIndex(
                name: "IX_Tozins_EmptyId",
                table: "Tozins",
                column: "EmptyId");

            migrationBuilder.CreateIndex(
                name: "IX_Tozins_FinancialDetailId",
                table: "Tozins",
                column: "FinancialDetailId");

            migrationBuilder.CreateIndex(
                name: "IX_Tozins_FullId",
                table: "Tozins",
                column: "FullId");

            migrationBuilder.CreateIndex(
                name: "IX_Tozins_FullSpecialId",
                table: "Tozins",
                column: "FullSpecialId");

            // MachinId is required, so every Tozins row has an entry in this index.
            migrationBuilder.CreateIndex(
                name: "IX_Tozins_MachinId",
                table: "Tozins",
                column: "MachinId");

            migrationBuilder.CreateIndex(
                name: "IX_Tozins_ReportId",
                table: "Tozins",
                column: "ReportId");

            migrationBuilder.CreateIndex(
                name: "IX_Tozins_SmsId",
                table: "Tozins",
                column: "SmsId");

            // Tozins.UserId is also checked through this index when a user is deleted, because of
            // the Restrict rule on that key.
            migrationBuilder.CreateIndex(
                name: "IX_Tozins_UserId",
                table: "Tozins",
                column: "UserId");

            // pdate: the Solar Hijri date of a DATE or DATETIME as 'YYYY-MM-DD' text (33-year
            // cycle arithmetic), NULL for NULL; raw SQL and ApplicationDbContext.MiladiToShamsi use it.
            migrationBuilder.Sql(@"
CREATE FUNCTION pdate(gdate DATETIME) RETURNS VARCHAR(10) CHARSET utf8mb4 DETERMINISTIC
BEGIN
    DECLARE gy, gm, gd, gy2, days, jy, jm, jd INT;
    IF gdate IS NULL THEN
        RETURN NULL;
    END IF;
    SET gy = YEAR(gdate), gm = MONTH(gdate), gd = DAY(gdate);
    SET gy2 = IF(gm > 2, gy + 1, gy);
    SET days = 355666 + 365 * gy + (gy2 + 3) DIV 4 - (gy2 + 99) DIV 100 + (gy2 + 399) DIV 400 + gd
        + ELT(gm, 0, 31, 59, 90, 120, 151, 181, 212, 243, 273, 304, 334);
    SET jy = -1595 + 33 * (days DIV 12053);
    SET days = days MOD 12053;
    SET jy = jy + 4 * (days DIV 1461);
    SET days = days MOD 1461;
    IF days > 365 THEN
        SET jy = jy + (days - 1) DIV 365;
        SET days = (days - 1) MOD 365;
    END IF;
    IF days < 186 THEN
        SET jm = 1 + days DIV 31, jd = 1 + days MOD 31;
    ELSE
        SET jm = 7 + (days - 186) DIV 30, jd = 1 + (days - 186) MOD 30;
    END IF;
    RETURN CONCAT(LPAD(jy, 4, '0'), '-', LPAD(jm, 2, '0'), '-', LPAD(jd, 2, '0'));
END");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropped first with IF EXISTS, so Down still runs if the function is already gone,
            // and since it reads no table its position here does not matter. Up uses plain CREATE
            // FUNCTION, which fails if pdate already exists. In its body, the first six months
            // have 31 days and the rest 30. So a remainder of 40 days gives month 2, day 10, and a
            // remainder of 200 gives 200 - 186 = 14, month 7, day 15. A remainder of 366 moves one
            // year on and leaves 0, giving month 1, day 1.
            migrationBuilder.Sql("DROP FUNCTION IF EXISTS pdate;");

            // Tables are dropped dependents first, because MySQL refuses to drop a table that
            // another table's foreign key still points at. MyConfigs, Tokens and Tozins therefore
            // go before Users, and Tozins before the tables it references.
            migrationBuilder.DropTable(
                name: "MyConfigs");

            // MyLogs has no foreign keys in either direction, so its position in this order is
            // free.
            migrationBuilder.DropTable(
                name: "MyLogs");

            // SmsTemplates has no foreign keys either; its SmsId column does not reference Sms.
            migrationBuilder.DropTable(
                name: "SmsTemplates");

            // Tokens references Users, so it must go before Users is dropped at the end.
            migrationBuilder.DropTable(
                name: "Tokens");

            // Tozins goes before Betons, Empties, FinancialDetails, FullSpecials, Fulls, Machines,
            // Reports and Sms, all dropped after it, and before Users.
            migrationBuilder.DropTable(
                name: "Tozins");

            // Betons references Customers, which is dropped later.
            migrationBuilder.DropTable(
                name: "Betons");

            // Empties could only go once Tozins was gone, because Tozins.EmptyId pointed at it.
            migrationBuilder.DropTable(
                name: "Empties");

            // FinancialDetails must go before FinancialAccounts, and it also references Users.
            migrationBuilder.DropTable(
                name: "FinancialDetails");

            // FullSpecials references Customers and Products, both of which are dropped later.
            migrationBuilder.DropTable(
                name: "FullSpecials");

            // Fulls references the same two tables, so it also goes before them.
            migrationBuilder.DropTable(
                name: "Fulls");

            // Machines must go before MachineTypes, which its MachineTypeId pointed at.
            migrationBuilder.DropTable(
                name: "Machines");

            // Reports and Sms lose their only referencing table once Tozins is dropped above.
            migrationBuilder.DropTable(
                name: "Reports");

            migrationBuilder.DropTable(
                name: "Sms");

            // FinancialAccounts comes after FinancialDetails and before Users.
            migrationBuilder.DropTable(
                name: "FinancialAccounts");

            // No table references Customers any more by this point.
            migrationBuilder.DropTable(
                name: "Customers");

            // Products is also free of references once Fulls and FullSpecials are dropped.
            migrationBuilder.DropTable(
                name: "Products");

            // MachineTypes comes after Machines; dropping it discards the seven seeded types along
            // with the table.
            migrationBuilder.DropTable(
                name: "MachineTypes");

            // Users is dropped last, after every table that referenced it is gone, and the seeded
            // user disappears with the table.
            migrationBuilder.DropTable(
                name: "Users");
        }
    }
}
