/*
 * Builds report data and hands it to a separate desktop program that prints or designs reports.
 * GenerateDsReport uses reflection over T's properties to turn a list of items into a one-table
 * DataSet. StartWinFormsReportApp adds tables from the report's stored SQL, writes the DataSet to
 * a JSON file, and launches the external executable with a JSON request. That request holds
 * company, user, date and extra variables. setFromAndToDate and setExtraVariables only store
 * values in fields, so they must be called before StartWinFormsReportApp for their values to reach
 * the request.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows;
using TozinProject.Data;
using TozinProject.Properties;
using Newtonsoft.Json;
using System.Text.Json;
using System.Data;
using Microsoft.EntityFrameworkCore;
using Dapper;
using System.Reflection; // For reflection
using System.Collections.Generic;
using System.Linq;


namespace TozinProject.Helpers
{
    public class ReportHelper
    {

        /// <summary>
        /// Created once per helper instance in the constructor and used for every report and user
        /// lookup this instance makes.
        /// </summary>
        private ApplicationDbContext _dbContext;
        private List<Dictionary<string, string>>? extraVariables;
        /// <summary>
        /// Kept across calls: FromDate and ToDate come from setFromAndToDate, while CurrentDate and
        /// CurrentTime are overwritten on each report start.
        /// </summary>
        private ReportDateTimeInfo reportDateTimeInfo = new ReportDateTimeInfo();



        public ReportHelper()
        {
            _dbContext = new ApplicationDbContext();
        }

        /// <summary>
        /// Needs the ReportWinForm folder under the current directory and a report with the given
        /// id, otherwise it throws. Tables from stored queries are added to the caller's own
        /// DataSet, so ds has changed when this method returns.
        /// </summary>
        public void StartWinFormsReportApp(DataSet ds, bool OpenDesign, Guid ReportId)
        {
            // Get current directory
            string projectDirectory = Directory.GetCurrentDirectory();
            if (!Directory.Exists(projectDirectory + "\\Assets\\ReportFile\\ReportWinForm"))
            {
                throw new Exception("سامانه گزارش ساز یافت نشد");
            }

            // Read untracked, so clearing SqlQuery for the designer below changes no tracked
            // record: a later run on this instance reads the stored queries again.
            var report = _dbContext.Reports.AsNoTracking().FirstOrDefault(r => r.Id == ReportId);
            if (report == null)
            {
                throw new Exception("گزارش یافت نشد");
            }

            // --- Execute Stored Queries ---
            if (!string.IsNullOrWhiteSpace(report.SqlQuery))
            {
                List<string> queries = null;
                try
                {
                    // SqlQuery holds a JSON array of SQL strings. For example, ["select ...", ""]
                    // yields two entries, and the blank one is skipped below.
                    queries = System.Text.Json.JsonSerializer.Deserialize<List<string>>(report.SqlQuery);
                }
                catch (System.Text.Json.JsonException jsonEx)
                {
                    throw new Exception("فرمت کوئری‌های ذخیره‌شده نامعتبر است", jsonEx);
                }

                if (queries != null && queries.Count > 0)
                {
                    // The connection belongs to the context; it is opened only when not already
                    // open, so repeated calls reuse it.
                    var dbConnection = _dbContext.Database.GetDbConnection();
                    if (dbConnection.State != ConnectionState.Open)
                        dbConnection.Open();

                    // The table name comes from the list index, not a running count. A blank entry
                    // still uses up its index, so ["q1", "", "q3"] gives tables Table2 and Table4.
                    for (int i = 0; i < queries.Count; i++)
                    {
                        var sql = queries[i];
                        if (string.IsNullOrWhiteSpace(sql))
                            continue;

                        using (var reader = dbConnection.ExecuteReader(sql))
                        {
                            var dataTable = new DataTable($"Table{i + 2}"); // First table is "Table1"
                            dataTable.Load(reader);
                            ds.Tables.Add(dataTable);
                        }
                    }
                }
            }

            // Serialize the DataSet to JSON
            string jsonData = JsonConvert.SerializeObject(ds, Formatting.Indented);
            // Write JSON to jsonData.json
            string jsonDataPath = projectDirectory + "\\Assets\\ReportFile\\ReportWinForm\\jsonData.json";
            // The path is fixed, so each call replaces the file written by the previous one.
            File.WriteAllText(jsonDataPath, jsonData);

            var companyInfo = AppConfiguration.GetCompanyInfo();
            // Matches the signed-in user by the id kept in the application settings.
            var user = _dbContext.Users.FirstOrDefault(u => u.Id == Settings.Default.CurrentUserId);
            Models.Report? reportRecord = null;
            // Only in design mode does the report record travel with the request, with its SQL
            // cleared; otherwise reportRecord stays null.
            if (OpenDesign)
            {
                reportRecord = report;
                reportRecord.SqlQuery = null;  // Exclude SQL query from serialization
            }


            PersianDate persianDate = new PersianDate();
            ReportCompanyInfo cInfo = new ReportCompanyInfo()
            {
                Name = companyInfo.Name,
                Manager = companyInfo.Manager,
                Tel1 = companyInfo.Tel1,
                Tel2 = companyInfo.Tel2,
                Tel3 = companyInfo.Tel3,
                EconomicCode = companyInfo.EconomicCode,
                Name2 = companyInfo.Name2,
                CurrencyUnit = AppConfiguration.mySetting.TxtMoneyUnit,
                Unit = AppConfiguration.mySetting.TxtUnit,
                Address=companyInfo.Address
                
            };

            ReportUserInfo userInfo = new ReportUserInfo
            {
                Name = user.Name
            };

            reportDateTimeInfo.CurrentDate = persianDate.DateToString(PersianDate.Now);
            // 24-hour clock, for example 14:05.
            reportDateTimeInfo.CurrentTime = DateTime.Now.ToString("HH:mm");

            var printRequest = new PrintRequest
            {
                OpenDesign = OpenDesign,
                ShowPrintPreview = report.ShowPrintPreview,
                ReportLocation = projectDirectory + "\\Assets\\ReportFile\\Templates\\" + report.FileName,
                DataVariables = new DataVariables
                {
                    CompanyInfo = cInfo,
                    User = userInfo,
                    DateTime = reportDateTimeInfo,
                    ExtraVariables = extraVariables,


                },
                reportRecord = reportRecord,

            };

            // Held in the arguments are the template path built from the report's FileName, the
            // preview flag and the variables gathered above.
            string jsonArguments = JsonConvert.SerializeObject(printRequest);

            string winFormsExePath = projectDirectory + "\\Assets\\ReportFile\\ReportWinForm\\TozinProjectWinFormsPrint.exe";

            try
            {
                // The JSON goes as one argument of an argument list, which quotes and escapes it.
                var startInfo = new ProcessStartInfo(winFormsExePath);
                startInfo.ArgumentList.Add(jsonArguments);
                // Started without waiting for it to exit. Only launch failures are caught and
                // shown in a message box; errors from earlier steps propagate to the caller.
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error launching WinForms app: " + ex.Message);
            }



        }

        /// <summary>
        /// Stored as given and kept on this instance until set again.
        /// </summary>
        public void setFromAndToDate(string fromDate, string toDate)
        {
            reportDateTimeInfo.FromDate = fromDate;
            reportDateTimeInfo.ToDate = toDate;
        }
        /// <summary>
        /// Passing null leaves ExtraVariables null in the next print request.
        /// </summary>
        public void setExtraVariables(List<Dictionary<string, string>>? myExtraVariables)
        {
            this.extraVariables = myExtraVariables;
        }


        /// <summary>
        /// Builds one column per public property of T and unwraps nullable types, so an int?
        /// property becomes an int column. Each element of SelectedItems is cast to T, and an
        /// element of another type throws.
        /// </summary>
        public DataSet GenerateDsReport<T>(IList SelectedItems, T inputModel)
        {
            // Create DataTable for T
            DataTable dt = new DataTable();
            Type type = typeof(T);
            foreach (PropertyInfo prop in type.GetProperties())
            {
                dt.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }

            // Add data to DataTable
            var rows = from T item in SelectedItems
                       select dt.LoadDataRow(
                           type.GetProperties().Select(p => p.GetValue(item, null)).ToArray(),
                           false);
            // With no items the returned table keeps its columns but has no rows.
            if (rows.Any())
                dt = rows.CopyToDataTable();

            // Create DataSet and add DataTable
            return new DataSet
            {
                Tables = { dt },

            };
        }


    }
}
