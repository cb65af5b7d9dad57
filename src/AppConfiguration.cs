/*
 * Keeps the program's settings in two stores and offers static helpers over both. Key–value
 * settings come from three optional JSON files that are layered into one configuration when the
 * class is first used. The file-based SaveSetting rewrites one file and rebuilds that
 * configuration. Other settings are JSON text stored in MyConfigs rows, found by a TypeConfig
 * string and, for per-user kinds, by UserId. The Save methods update or insert that row. The Get
 * and Initialize methods read it back, and the Initialize methods replace the shared static
 * objects that other code reads. DataGrid layouts are stored the same way, as serialized
 * GridConfiguration objects.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.ComponentModel.DataAnnotations;
using TozinProject.Enums;
using TozinProject.Helpers;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TozinProject.Data;
using TozinProject.DTOs.Requests.MyConfigs;
using TozinProject.Models;
using TozinProject.Views.MySetting;
using JsonSerializer = System.Text.Json.JsonSerializer;
using Newtonsoft.Json;
using Binding = System.Windows.Data.Binding;
using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore;

namespace TozinProject
{
    public static class AppConfiguration
    {
        /// <summary>
        /// Built by LoadConfiguration and read by GetSetting&lt;T&gt;. Each saved setting replaces
        /// the whole object; it is never edited in place.
        /// </summary>
        private static IConfigurationRoot _configuration;
        /// <summary>
        /// CheckAppVersion compares this value with the AppVersion key from the layered files.
        /// </summary>
        public static string CurrentAppVersion { get; } = "1.2.11";
        /// <summary>
        /// These shared objects start with their default values. Each Initialize method assigns a
        /// new object when a row exists, so code that kept the old reference still sees the old
        /// values.
        /// </summary>
        public static PermissionsHelper myPermissions = new PermissionsHelper();
        public static SettingHelper mySetting = new SettingHelper();
        public static CompanyInfo myCompanyInfo = new CompanyInfo();
        public static SmsSetting mySmsSetting = new SmsSetting();
        public static ServerSetting myServerSetting = new ServerSetting();


        /// <summary>
        /// Each path is relative and resolves against the working directory set in
        /// LoadConfiguration. Which file wins on a repeated key depends on the order in which
        /// LoadConfiguration adds them, not on this dictionary.
        /// </summary>
        private static readonly Dictionary<SettingsFile, string> SettingsFilePaths = new Dictionary<SettingsFile, string>
        {
            { SettingsFile.Local, "Configurations/localsettings.json" },
            { SettingsFile.Global, "Configurations/globalsettings.json" },
            { SettingsFile.User, "Configurations/usersettings.json" }
        };
        // Load configurations
        static AppConfiguration()
        {
            // Runs once, before any member of the class is first used, so GetSetting<T> always has
            // a built configuration to read.
            LoadConfiguration();
        }

        // Load the configuration from the files
        private static void LoadConfiguration()
        {
            // Files added later override earlier ones for the same key, so user beats global,
            // which beats local. optional: true skips a missing file instead of throwing.
            // reloadOnChange watches each file for edits. Paths resolve against the process's
            // current working directory.
            _configuration = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile(SettingsFilePaths[SettingsFile.Local], optional: true, reloadOnChange: true)
                .AddJsonFile(SettingsFilePaths[SettingsFile.Global], optional: true, reloadOnChange: true)
                .AddJsonFile(SettingsFilePaths[SettingsFile.User], optional: true, reloadOnChange: true)
                .Build();
        }

        // Retrieve a configuration setting
        public static T GetSetting<T>(string key, T defaultValue = default)
        {
            // The indexer gives null when no file defines the key, so a missing key returns
            // defaultValue. For example, GetSetting<string>("Database:Port", "3306") returns
            // "3306" when no file has that key. A key that is present is converted to T, and the
            // default is ignored.
            if(_configuration[key] == null)
            {
                return defaultValue;
            }
            return _configuration.GetValue<T>(key);
        }
        // Save a setting to a specific configuration file
        public static void SaveSetting(SettingsFile settingsFile, string key, string value)
        {
            // Unlike loading, saving needs the file to exist, because ReadAllText throws on a
            // missing path. An enum value that is not in the dictionary throws from the lookup.
            string filePath = SettingsFilePaths[settingsFile];
            // The whole file is parsed into a mutable JObject, so every other key in it survives
            // the rewrite.
            var jsonObj = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(File.ReadAllText(filePath));

            SetJsonValue(jsonObj, key, value);

            // The whole document is written back indented. The value is always stored as a JSON
            // string, even for a number or a boolean; GetSetting<T> converts it back when it is
            // read.
            File.WriteAllText(filePath, JsonConvert.SerializeObject(jsonObj, Formatting.Indented));
            // Rebuilds _configuration at once instead of waiting for reloadOnChange, so the next
            // GetSetting<T> call already sees the new value.
            LoadConfiguration();
        }
        /// <summary>
        /// Walks a colon-separated path, the same separator that configuration keys use, and
        /// creates an empty object for each missing segment. For "Database:Port", it makes sure
        /// jsonObj["Database"] exists and then sets that object's "Port" to value.
        /// </summary>
        private static void SetJsonValue(Newtonsoft.Json.Linq.JObject jsonObj, string key, string value)
        {
            var keys = key.Split(':');
            Newtonsoft.Json.Linq.JObject currentObj = jsonObj;

            for (int i = 0; i < keys.Length - 1; i++)
            {
                // Only missing segments are created. If an existing segment holds a plain value
                // instead of an object, the cast below throws.
                if (currentObj[keys[i]] == null)
                {
                    currentObj[keys[i]] = new Newtonsoft.Json.Linq.JObject();
                }

                currentObj = (Newtonsoft.Json.Linq.JObject)currentObj[keys[i]];
            }

            // A key with no colon skips the loop, and the value is set directly on the root
            // object.
            currentObj[keys.Last()] = value;
        }
        // Retrieve database connection string from configuration
        public static string GetConnectionString()
        {
            // Only the server is required. Database, user and password may be null, and
            // interpolation then writes them as empty values.
            string server = GetSetting<string>("Database:Server");
            if (string.IsNullOrEmpty(server))
                throw new ArgumentException("Database server is missing in configuration.");

            string database = GetSetting<string>("Database:Database");
            string username = GetSetting<string>("Database:Username");
            string password = GetSetting<string>("Database:Password");
            // The port falls back to 3306 when no settings file defines it.
            string port = GetSetting<string>("Database:Port", "3306");

            // Each value is inserted as-is, with no quoting.
            return $"Server={server};Database={database};User Id={username};Password={password};Port={port};Allow User Variables=True;SslMode=None;AllowPublicKeyRetrieval=True;";
        }
        public static bool CheckAppVersion()
        {
            // A missing key reads as null, which never equals CurrentAppVersion, so the method
            // returns false. It returns true only on an exact string match.
            string appCurrentVersion = GetSetting<string>("AppVersion");
            if (appCurrentVersion != CurrentAppVersion)
            {
                return false;
            }
            return true;

        }

        //دیتا بیس
        public static void SaveGridConfig(DataGrid dataGrid, int user_id)
        {
            // Records the grid's current look: font, size and, for each column, header, width,
            // position, visibility and sort direction.
            var gridConfig = new GridConfiguration
            {
                FontFamily = dataGrid.FontFamily.Source,
                FontSize = dataGrid.FontSize,
                Columns = new List<ColumnSettings>()
            };

            foreach (var column in dataGrid.Columns)
            {
                // ActualWidth is the rendered width, so star or auto widths are saved as fixed
                // numbers. The header text is the key LoadGridConfig uses to match columns, so a
                // renamed header loses its saved settings.
                gridConfig.Columns.Add(new ColumnSettings
                {
                    Header = column.Header?.ToString(),
                    Width = column.ActualWidth,
                    Index = column.DisplayIndex,
                    Visibility = column.Visibility,
                    SortDirection = column.SortDirection
                });
            }

            // The relaxed encoder leaves non-ASCII header text and font names unescaped in the
            // stored JSON.
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };

            var json = JsonSerializer.Serialize(gridConfig, options);
            using (ApplicationDbContext dbContext = new ApplicationDbContext())
            {
                // The row is keyed by user and the grid's Name. Grids that share a Name therefore
                // also share a layout. If a row matches, it is overwritten; otherwise a new row is
                // added.
                var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c => c.UserId == user_id && c.TypeConfig == dataGrid.Name);

                if (exitingRecord != null)
                {
                    exitingRecord.ValueJson = json;
                    // The row is tracked by this context, so SaveChanges writes the changed
                    // ValueJson.
                    dbContext.SaveChanges();
                }
                else
                {
                    var newRecord = new MyConfig
                    {
                        UserId = user_id,
                        TypeConfig = dataGrid.Name,
                        ValueJson = json
                    };
                    dbContext.MyConfigs.Add(newRecord);
                    dbContext.SaveChanges();
                }
            }
            // Shown only after the save succeeds; an exception before this line skips it.
            MessageBox.Show("ذخیره با موفقیت انجام شد");
        }
        /// <summary>
        /// Uses the same update-or-insert steps as SaveGridConfig, with the fixed type "Permission"
        /// per user, and stores json unchanged. It either returns true or throws a plain Exception
        /// that carries only the original message, so it never returns false.
        /// </summary>
        public static bool SavePermissionConfig(string json, int user_id)
        {
            try
            {
                using (ApplicationDbContext dbContext = new ApplicationDbContext())
                {
                    var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c => c.UserId == user_id && c.TypeConfig == "Permission");

                    if (exitingRecord != null)
                    {
                        exitingRecord.ValueJson = json;
                        dbContext.SaveChanges();
                    }
                    else
                    {
                        var newRecord = new MyConfig
                        {
                            UserId = user_id,
                            TypeConfig = "Permission",
                            ValueJson = json
                        };
                        dbContext.MyConfigs.Add(newRecord);
                        dbContext.SaveChanges();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Database overload of SaveSetting, separate from the file-based one. The lookup ignores
        /// UserId, so a single "Setting" row is shared by all users, and a new row is created
        /// without setting UserId.
        /// </summary>
        public static bool SaveSetting(string json)
        {
            try
            {
                using (ApplicationDbContext dbContext = new ApplicationDbContext())
                {
                    string typeConfig = "Setting";
                    var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c => c.TypeConfig == typeConfig);

                    if (exitingRecord != null)
                    {
                        exitingRecord.ValueJson = json;
                        dbContext.SaveChanges();
                    }
                    else
                    {
                        var newRecord = new MyConfig
                        {
                            TypeConfig = typeConfig,
                            ValueJson = json
                        };
                        dbContext.MyConfigs.Add(newRecord);
                        dbContext.SaveChanges();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Same shared-row update-or-insert as SaveSetting(string), keyed by "CompanyInfo".
        /// GetCompanyInfo and InitializeCompanyInfo read the same row.
        /// </summary>
        public static bool SaveCompanyInfo(string json)
        {
            try
            {
                using (ApplicationDbContext dbContext = new ApplicationDbContext())
                {
                    var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c =>c.TypeConfig == "CompanyInfo");

                    if (exitingRecord != null)
                    {
                        exitingRecord.ValueJson = json;
                        dbContext.SaveChanges();
                    }
                    else
                    {
                        var newRecord = new MyConfig
                        {
                            TypeConfig = "CompanyInfo",
                            ValueJson = json
                        };
                        dbContext.MyConfigs.Add(newRecord);
                        dbContext.SaveChanges();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Shared-row save keyed by "SmsSetting", read back by GetSmsSetting and
        /// InitializeSmsSetting.
        /// </summary>
        public static bool SaveSmsSetting(string json)
        {
            try
            {
                using (ApplicationDbContext dbContext = new ApplicationDbContext())
                {
                    var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c => c.TypeConfig == "SmsSetting");

                    if (exitingRecord != null)
                    {
                        exitingRecord.ValueJson = json;
                        dbContext.SaveChanges();
                    }
                    else
                    {
                        var newRecord = new MyConfig
                        {
                            TypeConfig = "SmsSetting",
                            ValueJson = json
                        };
                        dbContext.MyConfigs.Add(newRecord);
                        dbContext.SaveChanges();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Shared-row save keyed by "ServerSetting", read back by GetServerSetting and
        /// InitializeServerSetting.
        /// </summary>
        public static bool SaveServerSetting(string json)
        {
            try
            {
                using (ApplicationDbContext dbContext = new ApplicationDbContext())
                {
                    var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c => c.TypeConfig == "ServerSetting");

                    if (exitingRecord != null)
                    {
                        exitingRecord.ValueJson = json;
                        dbContext.SaveChanges();
                    }
                    else
                    {
                        var newRecord = new MyConfig
                        {
                            TypeConfig = "ServerSetting",
                            ValueJson = json
                        };
                        dbContext.MyConfigs.Add(newRecord);
                        dbContext.SaveChanges();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Per-user save that serializes the model itself instead of taking JSON. Only the lookup
        /// is awaited; both SaveChanges calls run synchronously.
        /// </summary>
        public static async Task<bool> SavePrintLastReceiptSetting(PrintLastReceipt model, int user_id)
        {
            try
            {
                using (ApplicationDbContext dbContext = new ApplicationDbContext())
                {
                    string typeConfig = "PrintLastReceipt";
                    // Serialized with Newtonsoft, which is also what GetPrintLastReceiptSetting
                    // uses to read it back.
                    string json = JsonConvert.SerializeObject(model, Formatting.Indented);

                    var exitingRecord = await dbContext.MyConfigs.FirstOrDefaultAsync(c => c.UserId == user_id && c.TypeConfig == typeConfig);

                    if (exitingRecord != null)
                    {
                        exitingRecord.ValueJson = json;
                        dbContext.SaveChanges();
                    }
                    else
                    {
                        var newRecord = new MyConfig
                        {
                            UserId = user_id,
                            TypeConfig = typeConfig,
                            ValueJson = json
                        };
                        dbContext.MyConfigs.Add(newRecord);
                        dbContext.SaveChanges();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Callers cannot await this method, so the layout is applied some time after the call
        /// returns. A row stored for this user and grid comes first. Otherwise the method uses
        /// Assets/DataGridConfig/&lt;Name&gt;.json under the working directory. If neither exists,
        /// the grid is left unchanged.
        /// </summary>
        public static async void LoadGridConfig(DataGrid dataGrid, int user_id)
        {
            using (ApplicationDbContext dbContext = new ApplicationDbContext())
            {
                var exitingRecord = await dbContext.MyConfigs.FirstOrDefaultAsync(c => c.UserId == user_id && c.TypeConfig == dataGrid.Name);

                string json = null;
                if (exitingRecord != null)
                {
                    json = exitingRecord.ValueJson;
                }
                else
                {
                    string configFilePath = Path.Combine(Directory.GetCurrentDirectory(), "Assets", "DataGridConfig", dataGrid.Name + ".json");
                    if (File.Exists(configFilePath))
                    {
                        json = File.ReadAllText(configFilePath);
                    }

                }
                if (json != null)
                {
                    // System.Text.Json matches property names case-sensitively by default. This
                    // works because SaveGridConfig writes the same names with the same serializer;
                    // a default file with different casing would load as empty values.
                    var gridConfig = JsonSerializer.Deserialize<GridConfiguration>(json);
                    try
                    {
                        // A font taken from a packed resource has a source that contains the pack
                        // scheme. It is rebuilt against the application's base URI so that the
                        // resource resolves. Any failure, including a null saved font, falls back
                        // to Segoe UI.
                        if (gridConfig.FontFamily.Contains("pack://application"))
                        {
                            dataGrid.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), gridConfig.FontFamily);
                        }
                        else
                        {
                            dataGrid.FontFamily = new FontFamily(gridConfig.FontFamily);
                        }
                    }
                    catch (Exception ex)
                    {
                        dataGrid.FontFamily = new FontFamily("Segoe UI");
                        Console.WriteLine("Error loading font: " + ex.Message);
                    }
                    var view = System.Windows.Data.CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);

                    dataGrid.FontSize = gridConfig.FontSize;

                    // Saved columns are matched by header text. A saved header with no matching
                    // column is ignored, and columns missing from the saved list keep their
                    // current settings.
                    foreach (var columnSetting in gridConfig.Columns)
                    {
                        var column = dataGrid.Columns.FirstOrDefault(c => c.Header?.ToString() == columnSetting.Header);
                        if (column != null)
                        {
                            // The saved number becomes a fixed pixel width, whatever sizing mode
                            // the column had before.
                            column.Width = new DataGridLength(columnSetting.Width);
                            // DisplayIndex must lie within the column count; a saved index from a
                            // grid with more columns is moved to the last place.
                            column.DisplayIndex = Math.Min(columnSetting.Index, dataGrid.Columns.Count - 1);
                            column.Visibility = columnSetting.Visibility;
                            // Setting SortDirection on a WPF column only shows the sort arrow; it
                            // does not re-sort the items.
                            column.SortDirection = columnSetting.SortDirection;
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Returns the user's Permission row as a map from name to flag, or null when the user has
        /// no row. The row is written by SavePermissionConfig; InitializePermission reads the same
        /// row into a PermissionsHelper instead.
        /// </summary>
        public static Dictionary<string, bool> GetPermissionConfig(int user_id)
        {
            try
            {

                using (ApplicationDbContext dbContext = new ApplicationDbContext())
                {
                    var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c => c.UserId == user_id && c.TypeConfig == "Permission");
                    if (exitingRecord != null)
                    {
                        return JsonConvert.DeserializeObject<Dictionary<string, bool>>(exitingRecord.ValueJson);
                    }
                    return null;

                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
        }
        /// <summary>
        /// Parameterless database overload, separate from GetSetting&lt;T&gt;. Returns the shared
        /// Setting row as loose values, or null when the row is absent. Newtonsoft turns whole
        /// numbers into long, other numbers into double, and nested objects into JObject.
        /// </summary>
        public static Dictionary<string, object> GetSetting()
        {
            try
            {

                using (ApplicationDbContext dbContext = new ApplicationDbContext())
                {
                    string typeConfig = "Setting";
                    var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c => c.TypeConfig == typeConfig);

                    if (exitingRecord != null)
                    {

                        return JsonConvert.DeserializeObject<Dictionary<string, object>>(exitingRecord.ValueJson);
                    }
                    return null;

                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
        }
        /// <summary>
        /// Unlike the permission and setting reads, a missing row gives a filled default object
        /// rather than null; every listed field except Name is an empty string.
        /// </summary>
        public static CompanyInfo GetCompanyInfo()
        {
            try
            {

                using (ApplicationDbContext dbContext = new ApplicationDbContext())
                {
                    var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c => c.TypeConfig == "CompanyInfo");

                    if (exitingRecord != null)
                    {
                        return JsonConvert.DeserializeObject<CompanyInfo>(exitingRecord.ValueJson);
                    }
                    return new CompanyInfo
                    {
                        Name = "شرکت تست",
                        Address = string.Empty,
                        Name2 = string.Empty,
                        Tel1 = string.Empty,
                        Tel2 = string.Empty,
                        Tel3 = string.Empty,
                        EconomicCode = string.Empty
                    };

                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
        }
        /// <summary>
        /// A missing row gives an SmsSetting whose listed fields are empty strings, so the returned
        /// object is never null.
        /// </summary>
        public static SmsSetting GetSmsSetting()
        {
            try
            {
                using (ApplicationDbContext dbContext = new ApplicationDbContext())
                {
                    var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c => c.TypeConfig == "SmsSetting");
                    if (exitingRecord != null)
                    {
                        return JsonConvert.DeserializeObject<SmsSetting>(exitingRecord.ValueJson);
                    }
                    return new SmsSetting
                    {
                        UserName = string.Empty,
                        Password = string.Empty,
                        FromNumber = string.Empty,
                        ApiKey = string.Empty,
                        ServerURL = string.Empty
                    };

                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
        }
        /// <summary>
        /// A missing row gives a ServerSetting with an empty ClientId and ServerURL, never null.
        /// </summary>
        public static ServerSetting GetServerSetting()
        {
            try
            {
                using (ApplicationDbContext dbContext = new ApplicationDbContext())
                {
                    var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c => c.TypeConfig == "ServerSetting");
                    if (exitingRecord != null)
                    {
                        return JsonConvert.DeserializeObject<ServerSetting>(exitingRecord.ValueJson);
                    }
                    return new ServerSetting
                    {
                        ClientId = string.Empty,
                        ServerURL = string.Empty
                    };

                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
        }
        /// <summary>
        /// Per-user read paired with SavePrintLastReceiptSetting. A missing row gives a new
        /// PrintLastReceipt with that type's own defaults.
        /// </summary>
        public static async Task<PrintLastReceipt> GetPrintLastReceiptSetting(int user_id)
        {
            try
            {
                using (ApplicationDbContext dbContext = new ApplicationDbContext())
                {
                    string typeConfig = "PrintLastReceipt";
                    var exitingRecord = await dbContext.MyConfigs.FirstOrDefaultAsync(c => c.UserId == user_id && c.TypeConfig == typeConfig);
                    if (exitingRecord != null)
                    {
                        return JsonConvert.DeserializeObject<PrintLastReceipt>(exitingRecord.ValueJson);
                    }
                    return new PrintLastReceipt();

                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
        }
        //برای شروع اطلاعات
        public static void InitializePermission(int UserId)
        {
            try
            {
                using (var dbContext = new ApplicationDbContext())
                {
                    // myPermissions is replaced only when this user has a stored row. Otherwise
                    // the previous object stays, which at first is the one from the field
                    // initializer. Code that reads myPermissions sees this user's flags only after
                    // this call.
                    var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c => c.UserId == UserId && c.TypeConfig == "Permission");
                    if (exitingRecord != null)
                    {
                        myPermissions = JsonConvert.DeserializeObject<PermissionsHelper>(exitingRecord.ValueJson);
                    }

                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public static void InitializeSetting(int UserId)
        {
            try
            {
                using (var dbContext = new ApplicationDbContext())
                {
                    // Loads the single shared Setting row into mySetting, the same row that
                    // SaveSetting(string) writes.
                    var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c => c.TypeConfig == "Setting");
                    if (exitingRecord != null)
                    {
                        // An empty number box reads as null and is skipped, so the field keeps its default.
                        mySetting = JsonConvert.DeserializeObject<SettingHelper>(exitingRecord.ValueJson, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    }

                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public static void InitializeCompanyInfo()
        {
            try
            {
                using (var dbContext = new ApplicationDbContext())
                {
                    var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c => c.TypeConfig == "CompanyInfo");
                    if (exitingRecord != null)
                    {
                        // With no row, myCompanyInfo keeps its current value; it does not get the
                        // filled default that GetCompanyInfo returns.
                        myCompanyInfo = JsonConvert.DeserializeObject<CompanyInfo>(exitingRecord.ValueJson);
                    }

                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public static void InitializeSmsSetting()
        {
            try
            {
                using (var dbContext = new ApplicationDbContext())
                {
                    var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c => c.TypeConfig == "SmsSetting");
                    if (exitingRecord != null)
                    {
                        // mySmsSetting is replaced only when the row exists; otherwise it keeps
                        // its current object.
                        mySmsSetting = JsonConvert.DeserializeObject<SmsSetting>(exitingRecord.ValueJson);
                    }

                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public static void InitializeServerSetting()
        {
            try
            {
                using (var dbContext = new ApplicationDbContext())
                {
                    var exitingRecord = dbContext.MyConfigs.FirstOrDefault(c => c.TypeConfig == "ServerSetting");
                    if (exitingRecord != null)
                    {
                        // myServerSetting is replaced only when the row exists; otherwise it keeps
                        // its current object.
                        myServerSetting = JsonConvert.DeserializeObject<ServerSetting>(exitingRecord.ValueJson);
                    }

                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public static void Validate(object model)
        {
            // A null model makes the ValidationContext constructor throw.
            var context = new ValidationContext(model);
            var results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
            
            // validateAllProperties checks every data-annotation attribute, not just Required.
            // Only the model's own properties are checked; nested objects are not validated.
            if (!Validator.TryValidateObject(model, context, results, validateAllProperties: true))
            {
                // Throw a ValidationException with the first validation error message
                throw new ValidationException(results.First().ErrorMessage);
            }
        }
    }

}
