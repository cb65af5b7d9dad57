/*
 * Shows the reports of one group in a grid and manages them. Users can add and edit through a
 * separate dialog, delete a row together with its template file, import .mrt templates, rebuild
 * rows from the templates folder, and open the designer for the selected report. LoadData is the
 * hub: it builds a fresh database context and the group's list, and the handlers call it again
 * after they change rows or files. Handlers therefore rely on it having run once from
 * Window_Loaded. Template metadata comes from the ReportDescription element of each .mrt file as
 * key=value lines, read by getReportDescription or by the separate parser inside the legacy
 * import.
 */
using System.Data;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using TozinProject.Data;
using TozinProject.Enums;
using TozinProject.Helpers;
using TozinProject.Models;
using TozinProject.Properties;
using TozinProject.Views.ExtraView;
using Control = System.Windows.Forms.Control;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using DataTable = System.Data.DataTable;

namespace TozinProject.Views.Report;

public partial class ReportList : Window
{
    /// <summary>
    /// Replaced by a new context on every LoadData call, so each handler works against the context
    /// of the most recent load.
    /// </summary>
    private ApplicationDbContext _dbContext;
    /// <summary>
    /// Rebuilt on every load over the grid and the freshly queried list.
    /// </summary>
    private MyDataGridHelper<Models.Report> MDG;
    /// <summary>
    /// Fixes which group this window lists. New reports from the add dialog are created for it.
    /// </summary>
    private GroupNameReport GroupName;
    /// <summary>
    /// Kept only to be handed, as a copy, to the report designer.
    /// </summary>
    private DataSet myDs;
    /// <summary>
    /// Passed to the report helper only when both this and ToDate are non-null.
    /// </summary>
    private string FromDate;
    private string ToDate;
    /// <summary>
    /// Holds only the rows of this window's group from the last load. The import paths look up
    /// ReportRow here by Id, so a report of another group is never found and falls back to 0.
    /// </summary>
    List<Models.Report> _originalData;
    /// <summary>
    /// Optional and may stay null, in which case the designer gets no extra variables.
    /// </summary>
    private List<Dictionary<string, string>> extraVariables;

    /// <summary>
    /// Only stores the inputs; nothing is queried until the Loaded event calls LoadData.
    /// </summary>
    public ReportList(DataSet ds, GroupNameReport groupName, string fromDate, string toDate, List<Dictionary<string, string>> myExtraVariables = null)
    {
        InitializeComponent();
        GroupName = groupName;
        myDs = ds;
        FromDate = fromDate;
        ToDate = toDate;
        extraVariables = myExtraVariables;
    }

    /// <summary>
    /// Requeries the group's reports on a new context and rebinds the grid. When a row is passed,
    /// that row is selected again after the reload.
    /// </summary>
    private void LoadData(Models.Report isSelectedRow)
    {
        _dbContext = new ApplicationDbContext();
        // The filter uses the window's group, so reports of other groups in the same table are not
        // shown here.
        _originalData = _dbContext.Reports.Where(report => report.GroupName == GroupName).ToList();

        MDG = new MyDataGridHelper<Models.Report>(ReportListDataGrid, _originalData);
        MDG.SetSearchTextBox(TxtAllSearch);
        // Runs the filter once with whatever text is already in the search box, so a reload starts
        // from the current search rather than the full list.
        MDG.ApplyFilterAllColumns(TxtAllSearch.Text);
        if (isSelectedRow != null)
        {
            // The reloaded rows are new instances from a new context, so the previous row is
            // matched by Id, not by reference. If the row no longer passes the filter or was
            // removed, nothing is selected.
            var itemRow = ReportListDataGrid.Items.Cast<Models.Report>().FirstOrDefault(x => x.Id == isSelectedRow.Id);
            if (itemRow != null)
            {
                ReportListDataGrid.SelectedItem = itemRow;
                ReportListDataGrid.CurrentItem = itemRow;
                ReportListDataGrid.ScrollIntoView(itemRow);
                ReportListDataGrid.Focus();
            }
        }
    }

    /// <summary>
    /// Loads the rows first and then applies the current user's saved grid layout to the bound
    /// grid.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        LoadData(null);
        AppConfiguration.LoadGridConfig(ReportListDataGrid, Settings.Default.CurrentUserId);
    }

    /// <summary>
    /// F2, F3 and F8 raise the Click event on the matching buttons, so the shortcuts run the very
    /// same handlers as the mouse. Any other key falls through untouched.
    /// </summary>
    private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        switch (e.Key)
        {
            case System.Windows.Input.Key.F2:
                BtnAdd.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                break;
            case System.Windows.Input.Key.F3:
                BtnEdit.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                break;
            case System.Windows.Input.Key.F8:
                BtnDelete.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                break;
            case System.Windows.Input.Key.Escape:
                // Setting DialogResult requires the window to have been opened with ShowDialog.
                DialogResult = false;
                Close();
                break;
        }
    }

    private void BtnAdd_Click(object sender, RoutedEventArgs e)
    {
        // The dialog receives the group so the new report belongs to this list. The grid is
        // reloaded only when the dialog reports success.
        var report_frm = new WinReport(GroupName);
        if (report_frm.ShowDialog() == true)
        {
            LoadData(null);
        }
    }

    /// <summary>
    /// Opens the edit dialog for the selected row. After a successful save it reloads, passing that
    /// row so the selection is restored by Id.
    /// </summary>
    private void BtnEdit_Click(object sender, RoutedEventArgs e)
    {
        if (ReportListDataGrid.SelectedItem != null)
        {
            var selectedReport = (Models.Report)ReportListDataGrid.SelectedItem;
            var report_frm = new WinReport(selectedReport);
            if (report_frm.ShowDialog() == true)
            {
                LoadData(selectedReport);
                return;
            }
        }
        else
        {
            MessageBox.Show("لطفا یک رکورد را برای ویرایش انتخاب کنید");
        }
    }

    /// <summary>
    /// Deletes the selected report's row and its template file under one database transaction. The
    /// commit comes last, so an exception in the lookup, the save or the file deletion rolls the
    /// row back and shows the message. The grid is reloaded in every case.
    /// </summary>
    private void BtnDelete_Click(object sender, RoutedEventArgs e)
    {
        // The last argument makes Yes the default button of the confirmation.
        if (MessageBox.Show("آیا از حذف ایتم انتخاب شده مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
        {
            using var transaction = _dbContext.Database.BeginTransaction();

            try
            {
                var selectedReport = (Models.Report)ReportListDataGrid.SelectedItem;

                // The row is fetched again through the context, so the entity removed is a tracked
                // one rather than the grid's item.
                var ReportRow = _dbContext.Reports.FirstOrDefault(c => c.Id == selectedReport.Id);
                if (ReportRow == null) throw new Exception("ای دی برای حذف اشتباه است");

                _dbContext.Reports.Remove(ReportRow);
                _dbContext.SaveChanges();

                string currentDirectory = Directory.GetCurrentDirectory();
                // Path.GetFileName strips any folder stored in FileName, so only the bare name is
                // joined to the templates folder. For example, a stored "sub\a.mrt" deletes
                // Templates\a.mrt.
                string templatePath = Path.Combine(currentDirectory + "\\Assets\\ReportFile\\Templates", Path.GetFileName(ReportRow.FileName));

                // Check if the file exists before attempting to delete it
                if (File.Exists(templatePath))
                {
                    // Delete the file
                    File.Delete(templatePath);
                }

                transaction.Commit();
            }
            catch (Exception exp)
            {
                transaction.Rollback();
                MessageBox.Show(exp.Message);
            }
            finally
            {
                LoadData(null);
            }
        }
    }

    /// <summary>
    /// Rebuilds rows from the .mrt files in the templates folder. Each file with a usable
    /// description whose Id has no row in the database becomes a new report. Any exception stops
    /// the run before SaveChangesAsync, so no new rows from that run are written, and the message
    /// is shown.
    /// </summary>
    private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Reads every report in the table, not only this window's group.
            var Reports = await _dbContext.Reports.ToListAsync();
            foreach (var item in Reports)
            {
                var tozin = await _dbContext.Tozins.AsNoTracking().FirstOrDefaultAsync(t => t.ReportId == item.Id);

                if (tozin == null)
                {
                    _dbContext.Reports.Remove(item);
                }
            }

            _dbContext.ChangeTracker.Clear();

            string currentDirectory = Directory.GetCurrentDirectory() + "\\Assets\\ReportFile\\Templates";
            // The build creates the Templates folder; were it missing, GetFiles would throw
            // DirectoryNotFoundException and the catch below would show that message.
            var files = Directory.GetFiles(currentDirectory, "*.mrt");
            List<Models.Report> NewReports = new();
            foreach (var filePath in files)
            {
                var reportDescription = getReportDescription(filePath);
                if (reportDescription == null)
                {
                    // A file whose description is missing or has no Id is removed from the folder,
                    // not just skipped.
                    File.Delete(filePath);
                    continue;
                }
                int report_row = 0;

                // ReportRow is carried over from the group's in-memory list; Inspection is taken
                // from the file's own flag.
                var report = _originalData.AsEnumerable().FirstOrDefault(r => r.Id == reportDescription.Id);
                if (report != null)
                {
                    report_row = report.ReportRow;
                }

                // The existence check is by Id against the whole table, so a template already
                // registered under another group is not added again.
                var existingReport = await _dbContext.Reports.FirstOrDefaultAsync(r => r.Id == reportDescription.Id);
                if (existingReport == null)
                {
                    var newReport = new Models.Report
                    {
                        Id = reportDescription.Id,
                        Name = reportDescription.Name,
                        FileName = reportDescription.FileName,
                        GroupName = reportDescription.GroupName,
                        ReportRow = report_row,
                        Sequence = reportDescription.Sequence,
                        IsReciept = reportDescription.IsReciept,
                        Inspection = reportDescription.Inspection,
                        ShowPrintPreview = reportDescription.ShowPrintPreview
                    };

                    NewReports.Add(newReport);
                }
            }
            // All new rows are saved in one call after the scan, and the grid is reloaded only
            // when that succeeds.
            await _dbContext.Reports.AddRangeAsync(NewReports);
            await _dbContext.SaveChangesAsync();
            LoadData(null);
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message);
        }
    }

    private void BtnSaveGridConfig_Click(object sender, RoutedEventArgs e)
    {
        AppConfiguration.SaveGridConfig(ReportListDataGrid, Settings.Default.CurrentUserId);
    }

    /// <summary>
    /// Starts the dialog from the grid's current font. On confirmation it builds a FontFamily from
    /// the chosen family name. The change is not stored here; BtnSaveGridConfig is the path that
    /// persists grid settings.
    /// </summary>
    private void BtnSetFontGrid_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new FontSelectionDialog(ReportListDataGrid.FontFamily, ReportListDataGrid.FontSize);
        if (dialog.ShowDialog() == true)
        {
            ReportListDataGrid.FontFamily = new FontFamily(dialog.SelectedFontFamily);
            ReportListDataGrid.FontSize = dialog.SelectedFontSize;
        }
    }

    /// <summary>
    /// Imports one .mrt template. The target row is refused when the file name is already
    /// registered or the file has no usable description; both cases throw to the outer catch and
    /// show an error. Otherwise the file is copied into the templates folder and the row is saved.
    /// </summary>
    private void BtnImport_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var openFileDialog = new OpenFileDialog
            {
                Title = "Select a .mrt File",
                Filter = "MRT Files (*.mrt)|*.mrt", // only .mrt files
                CheckFileExists = true,
                CheckPathExists = true
            };

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var sourceFilePath = openFileDialog.FileName;

                Models.Report newReport = null;
                //Check if already exist the same template name in row
                var report = _dbContext.Reports.FirstOrDefault(c => c.FileName == openFileDialog.SafeFileName);
                if (report == null)
                {
                    // Parsing errors in the file, such as a line without "=" or an invalid Id,
                    // also land in the outer catch.
                    var reportDescription = getReportDescription(sourceFilePath);
                    if (reportDescription == null)
                    {
                        throw new Exception("گزارش شما دارای Id در ReportDescription نمی باشد");
                    }
                    //New Report add to DB
                    newReport = new Models.Report
                    {
                        Id = reportDescription.Id,
                        Name = reportDescription.Name,
                        FileName = reportDescription.FileName,
                        GroupName = reportDescription.GroupName,
                        ReportRow = 0,
                        Sequence = reportDescription.Sequence,
                        IsReciept = reportDescription.IsReciept,
                        Inspection = reportDescription.Inspection,
                        ShowPrintPreview = reportDescription.ShowPrintPreview,
                    };
                }
                else
                {
                    throw new Exception("نام فایل این گزارش در دیتابیس وجود دارد");
                }


                string currentDirectory = Directory.GetCurrentDirectory() + "\\Assets\\ReportFile\\Templates";
                string destinationPath = Path.Combine(currentDirectory, Path.GetFileName(sourceFilePath));

                try
                {
                    // Check if the file already exists in the destination
                    if (File.Exists(destinationPath))
                    {
                        // Ask the user for confirmation
                        MessageBoxResult result = MessageBox.Show(
                            "با نام این فایل گزارشی قبلا در پوشه مربوطه وجود دارد آیا مایل به ادامه کار هستید؟",
                            "اطلاع رسانی",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question
                        );

                        // Choosing Yes overwrites the file on disk; this branch writes nothing to
                        // the database. Choosing No leaves both the file and the database
                        // unchanged.
                        if (result == MessageBoxResult.Yes)
                        {
                            File.Copy(sourceFilePath, destinationPath, true); // Overwrite the file
                            MessageBox.Show("فایل با موفقیت جایگزین شد!", "عملیات موفق", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    else
                    {
                        // The copy runs before the row is saved. A failure in either step is shown
                        // by the inner catch, and the grid still reloads.
                        File.Copy(sourceFilePath, destinationPath);
                        _dbContext.Reports.Add(newReport);
                        _dbContext.SaveChanges();
                        MessageBox.Show("فایل با موفقیت کپی شد!", "عملیات موفق", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("An error occurred: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    LoadData(null);
                }
            }
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message, "عملیات خطا", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Imports several templates written in the older description format. Each file is handled on
    /// its own, and its errors are collected rather than stopping the loop. All new rows are
    /// written by one SaveChanges after the loop, and a summary of the counts and up to five error
    /// messages is shown.
    /// </summary>
    private void BtnImportOldReport_Click(object sender, RoutedEventArgs e)
    {
        // Create OpenFileDialog to select multiple .mrt files
        var openFileDialog = new OpenFileDialog
        {
            Title = "Select .mrt Files",
            Filter = "MRT Files (*.mrt)|*.mrt", // Only .mrt files
            CheckFileExists = true,
            CheckPathExists = true,
            Multiselect = true // Enable multiple file selection
        };

        // Show the dialog and process the result
        if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            // The folder is created if absent, unlike the other import and refresh paths, which
            // expect it to exist.
            var destinationDirectory = Path.Combine(Directory.GetCurrentDirectory(), @"Assets\ReportFile\Templates");

            // Ensure the destination directory exists
            if (!Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }

            // Track results for user feedback
            int totalFiles = openFileDialog.FileNames.Length;
            int copiedCount = 0;
            int replacedCount = 0;
            int skippedCount = 0;
            List<string> errors = new List<string>();

            // Process each selected file
            foreach (var sourceFilePath in openFileDialog.FileNames)
            {
                string fileName = Path.GetFileName(sourceFilePath);
                string destinationPath = Path.Combine(destinationDirectory, fileName);

                try
                {
                    // The row lookup is by bare file name and happens before the copy; a file that
                    // already has a row is copied but not registered again.
                    var newReport = _dbContext.Reports.FirstOrDefault(r => r.FileName == fileName);

                    // Handle existing files
                    if (File.Exists(destinationPath))
                    {
                        // A file already present in the folder is counted as skipped and neither
                        // copied nor registered, even if it has no row.
                        skippedCount++;
                        continue;
                    }
                    // Copy the file
                    File.Copy(sourceFilePath, destinationPath);
                    copiedCount++;

                    //Create new record
                    if (newReport == null)
                    {
                        XDocument doc = XDocument.Load(sourceFilePath);
                        // Files without a ReportDescription element are still copied and counted,
                        // but produce no row.
                        string reportDescription = doc.Root.Element("ReportDescription")?.Value;
                        // Stays at this value when ReportName is missing or matches none of the
                        // names below.
                        var groupName = GroupNameReport.sss;
                        if (reportDescription != null)
                        {
                            string reportNameFromRoot = doc.Root.Element("ReportName")?.Value;
                            switch (reportNameFromRoot)
                            {
                                case "EmptyWeightReport":
                                    groupName = GroupNameReport.EmptyWeightList;
                                    break;
                                case "FullWeightReport":
                                    groupName = GroupNameReport.FullWeightList;
                                    break;
                                case "FullSpecialWeightReport":
                                    groupName = GroupNameReport.FullSpecialWeightList;
                                    break;
                                case "BetonWeightReport":
                                    groupName = GroupNameReport.BetonWeightList;
                                    break;
                                case "SailorReport":
                                    groupName = GroupNameReport.CustomerList;
                                    break;
                                case "thingReport":
                                    groupName = GroupNameReport.ProductList;
                                    break;
                                case "AccReport":
                                    groupName = GroupNameReport.FinancialDetail;
                                    break;
                            }

                            var name = "";
                            // The fallback Id for files whose description has no reports__id line.
                            var currentReportId = Guid.NewGuid();
                            var isreceipt = false;
                            var noPreview = false;
                            var sequence = 0;
                            // Devide rows of description
                            var descriptions = reportDescription.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var row in descriptions)
                            {
                                // Keys are lower-cased before matching, so "Reports__Id" and
                                // "reports__id" are treated alike. A line without "=" makes
                                // Substring throw, which records an error for the whole file.
                                switch (row.Substring(0, row.IndexOf("=")).ToLower())
                                {
                                    case "name":
                                        name = row.Substring(row.IndexOf("=") + 1);
                                        break;
                                    case "reports__id":
                                        // An unparsable Id does not reject the file; it gets a new
                                        // random Id instead.
                                        var isValidReportId = Guid.TryParse(row.Substring(row.IndexOf("=") + 1), out var reportId);
                                        if (isValidReportId)
                                        {
                                            currentReportId = reportId;
                                        }
                                        else
                                        {
                                            currentReportId = Guid.NewGuid();
                                        }
                                        break;
                                    case "is_reciept":
                                        if (row.Substring(row.IndexOf("=") + 1).ToLower() == "true")
                                            isreceipt = true;
                                        break;
                                    case "print_nopreview":
                                        // The old flag has the opposite sense:
                                        // print_nopreview=true later becomes ShowPrintPreview
                                        // false.
                                        if (row.Substring(row.IndexOf("=") + 1).ToLower() == "true")
                                            noPreview = true;
                                        break;
                                    case "sort":
                                        // A non-numeric sort value throws a FormatException, which
                                        // is caught below as an error for this file.
                                        sequence = Convert.ToInt32(row.Substring(row.IndexOf("=") + 1));
                                        break;
                                }
                            }
                            //Check if the report already exist
                            int report_row = 0;
                            var inspection = false;
                            // Unlike the refresh path, both ReportRow and Inspection are carried
                            // over from the in-memory group list when the Id matches.
                            var report = _originalData.AsEnumerable().FirstOrDefault(r => r.Id == currentReportId);
                            if (report != null)
                            {
                                report_row = report.ReportRow;
                                inspection = report.Inspection;
                            }

                            //Create new record
                            var reportRow = new Models.Report
                            {
                                Id = currentReportId,
                                Name = name,
                                FileName = fileName,
                                GroupName = groupName,
                                ReportRow = report_row,
                                Sequence = sequence,
                                IsReciept = isreceipt,
                                Inspection = inspection,
                                ShowPrintPreview = !noPreview
                            };
                            // The row is only tracked here; it is written by the single
                            // SaveChanges after the loop.
                            _dbContext.Reports.Add(reportRow);
                        }
                    }
                }
                catch (Exception ex)
                {
                    errors.Add("فایل '" + fileName + "': " + ex.Message);
                }
            }

            try
            {
                // A failure here is reported as a single error entry, whatever the number of rows
                // pending.
                _dbContext.SaveChanges();
            }
            catch (Exception ex)
            {
                errors.Add("خطا در ذخیره تغییرات دیتابیس: " + ex.Message);
            }
            // Show summary results
            var resultMessage = $"عملیات وارد کردن فایل\u200Cها کامل شد:\n" +
                               $"✓ کپی شده: {copiedCount}\n" +
                               $"✓ جایگزین شده: {replacedCount}\n" +
                               $"⚠ نادیده گرفته: {skippedCount}\n" +
                               $"✗ خطا: {errors.Count}";

            if (errors.Any())
            {
                // The count line reports all errors, but only the first five messages are listed.
                resultMessage += "\n\nجزئیات خطاها:\n" + string.Join("\n", errors.Take(5));
            }

            MessageBox.Show(resultMessage, "خلاصه عملیات",
                MessageBoxButton.OK,
                errors.Any() ? MessageBoxImage.Warning : MessageBoxImage.Information);

            // Reload after the summary so the grid reflects whatever was saved.
            LoadData(null);
        }
    }

    /// <summary>
    /// Convert List <T> to DateTable 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="data"></param>
    /// <returns></returns>
    public DataTable ConvertToDataTable<T>(IList<T> data)
    {
        DataTable table = new DataTable();
        PropertyInfo[] Props = typeof(T).GetProperties();
        foreach (PropertyInfo prop in Props)
        {
            table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
        }
        foreach (T item in data)
        {
            DataRow row = table.NewRow();
            foreach (PropertyInfo prop in Props)
            {
                row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
            }
            table.Rows.Add(row);
        }
        return table;
    }

    /// <summary>
    /// Returns the parsed description of a template, or null when the file has no ReportDescription
    /// element or no Id line. XDocument.Load and the line parsing may throw; callers handle those
    /// exceptions. The returned FileName is the bare name of the path given.
    /// </summary>
    public ReportDescriptionModel getReportDescription(string sourceFilePath)
    {
        ReportDescriptionModel report = null;
        var fileName = Path.GetFileName(sourceFilePath);
        XDocument doc = XDocument.Load(sourceFilePath);
        // Only a direct child of the root named ReportDescription, with no namespace, is read.
        string reportDescription = doc.Root.Element("ReportDescription")?.Value;
        if (reportDescription != null)
        {
            var reportId = Guid.Empty;
            var name = "";
            var groupName = GroupNameReport.sss;
            bool isreceipt = false;
            bool showPrintPreview = false;
            bool isInnerOrDownBalanceCount = false;
            int sequence = 0;

            // Devide rows of description
            var descriptions = reportDescription.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var row in descriptions)
            {
                // Keys match case-sensitively here, unlike the legacy parser, which lower-cases
                // them; the legacy id key is read as Id too, so a template brought in by the
                // legacy import keeps its Id and is not taken for one without. A row without "="
                // makes IndexOf return -1, Substring(0, -1) throws, and the whole file is rejected.
                switch (row.Substring(0, row.IndexOf("=")))
                {
                    case "Id":
                    case "reports__id":
                        // Guid.Parse throws on a malformed Id, so such a file fails instead of
                        // getting a new Id as in the legacy import.
                        reportId = Guid.Parse(row.Substring(row.IndexOf("=") + 1));
                        break;
                    case "Name":
                        // IndexOf finds the first "=", so any later "=" stays in the value:
                        // "Name=a=b" yields "a=b". A repeated key overwrites the earlier value.
                        name = row.Substring(row.IndexOf("=") + 1);
                        break;
                    case "GroupName":
                        // The value is the enum's number, not its name: "GroupName=3" becomes
                        // (GroupNameReport)3. Text that is not a number throws a FormatException.
                        groupName = (GroupNameReport)Convert.ToInt16(row.Substring(row.IndexOf("=") + 1));
                        break;
                    case "IsReciept":
                        if (row.Substring(row.IndexOf("=") + 1).ToLower() == "true")
                            isreceipt = true;
                        break;
                    case "ShowPrintPreview":
                        if (row.Substring(row.IndexOf("=") + 1).ToLower() == "true")
                            showPrintPreview = true;
                        break;
                    case "Sequence":
                        sequence = Convert.ToInt32(row.Substring(row.IndexOf("=") + 1));
                        break;
                    case "Inspection":
                        if (row.Substring(row.IndexOf("=") + 1).ToLower() == "true")
                            isInnerOrDownBalanceCount = true;
                        break;
                }
            }

            // Without an Id the other keys are discarded and the method returns null, which
            // callers treat as a template without a usable description.
            if (reportId != Guid.Empty)
            {
                report = new ReportDescriptionModel
                {
                    Id = reportId,
                    Name = name,
                    FileName = fileName,
                    GroupName = groupName,
                    Sequence = sequence,
                    Inspection = isInnerOrDownBalanceCount,
                    IsReciept = isreceipt,
                    ShowPrintPreview = showPrintPreview
                };
            }

        }

        return report;
    }

    /// <summary>
    /// Opens the designer for the selected row. The date range is handed over only when both ends
    /// were given to the window, and extra variables only when present.
    /// </summary>
    private void BtnDesignReport_Click(object sender, RoutedEventArgs e)
    {
        if (ReportListDataGrid.SelectedItem != null)
        {
            var selectedReport = (Models.Report)ReportListDataGrid.SelectedItem;
            var rp = new ReportHelper();
            if (FromDate != null && ToDate != null)
            {
                rp.setFromAndToDate(FromDate, ToDate);
            }

            if (extraVariables != null)
            {
                rp.setExtraVariables(extraVariables);
            }

            // A copy of the DataSet given to this window goes to the designer, together with the
            // selected report's Id, so the tables the report adds are not kept for the next run.
            rp.StartWinFormsReportApp(myDs.Copy(), true, selectedReport.Id);
        }
        else
        {
            MessageBox.Show("لطفا یک رکورد را برای ویرایش انتخاب کنید");
        }
    }
}

/// <summary>
/// Holds the values parsed from a template's ReportDescription, which the import and refresh paths
/// copy into a Report row. ShowPrintPreview defaults to true, but getReportDescription always sets
/// it explicitly, to false unless the file says true.
/// </summary>
public class ReportDescriptionModel
{
    /// <summary>
    /// The guid key for each report grouped
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// The report name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The path name for mrt file is being used on preview report from the report list window
    /// </summary>
    public string FileName { get; set; }

    /// <summary>
    /// The group of the mrt file is beloging
    /// </summary>
    public GroupNameReport GroupName { get; set; }
    /// <summary>
    /// this flag is declare if this mrt file is printable as a receipt or not
    /// </summary>
    public bool IsReciept { get; set; }

    /// <summary>
    /// The block number of the report in mrt files which are grouped near by each other 
    /// and have same Id and all of them show in order in single report
    /// </summary>
    public int Sequence { get; set; }

    /// <summary>
    /// The flag for recalc balance of a tozin or not
    /// </summary>
    public bool Inspection { get; set; }

    /// <summary>
    /// The flag to declare how to show report
    /// </summary>
    public bool ShowPrintPreview { get; set; } = true;
}
