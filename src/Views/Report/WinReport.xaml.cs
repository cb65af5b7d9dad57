/*
 * Dialog that adds or edits one Report row. The GroupNameReport constructor leaves WindowsMod at
 * its default Add. The Report constructor switches to Edit and copies the row into the controls.
 * Window_Loaded creates the context that BtnAccept_Click uses, so Accept depends on the window
 * having loaded. Accept writes inside a transaction and closes with DialogResult true only after
 * commit; any failure shows its message and leaves the window open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore.Storage;
using TozinProject.Data;
using TozinProject.Enums;
using TozinProject.Helpers;
using TozinProject.Models;

namespace TozinProject.Views.Report
{
    public partial class WinReport : Window
    {
        private enum Mod
        {
            Add = 0,
            Edit = 1
        }
        /// <summary>
        /// Created in Window_Loaded rather than in a constructor.
        /// </summary>
        private ApplicationDbContext _dbContext;
        TextBoxFormatNumberHelper _TxtSequence;
        TextBoxFormatNumberHelper _TxtReportRow;
        Models.Report myReport;
        Mod WindowsMod;
        GroupNameReport GroupName;

        /// <summary>
        /// Add mode: only the group is stored, and the new row takes it on Accept.
        /// </summary>
        public WinReport(GroupNameReport groupName)
        {
            InitializeComponent();
            myAfterInitializeComponent();
            GroupName = groupName;
        }
        /// <summary>
        /// Edit mode keeps the passed row for its Id and group; Accept reloads the row by that Id
        /// instead of saving this instance.
        /// </summary>
        public WinReport(Models.Report report)
        {
            InitializeComponent();
            myAfterInitializeComponent();
            WindowsMod = Mod.Edit;
            myReport = report;
            GroupName = report.GroupName;
            TxtName.Text = report.Name;
            TxtFileName.Text = report.FileName;
            _TxtSequence.setValue(report.Sequence);
            _TxtReportRow.setValue(report.ReportRow);
            ChkReceipt.IsChecked = Convert.ToBoolean(report.IsReciept);
            Chk_Receipt_Inspection.IsChecked = Convert.ToBoolean(report.Inspection);
            ChkShowPrintPreview.IsChecked = Convert.ToBoolean(report.ShowPrintPreview);
            TxtSqlQueryJson.Text = report.SqlQuery;
        }

        /// <summary>
        /// Both constructors call this before touching _TxtSequence or _TxtReportRow, which wrap
        /// the number boxes.
        /// </summary>
        private void myAfterInitializeComponent()
        {
            _TxtSequence = new TextBoxFormatNumberHelper(TxtSequence, "", 3, 0);
            _TxtReportRow = new TextBoxFormatNumberHelper(TxtReportRow, "", 3, 0);
        }

        /// <summary>
        /// Uses the transaction so a failure before Commit leaves no partial change. Disposing it
        /// uncommitted rolls it back.
        /// </summary>
        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            using (IDbContextTransaction _dbContextTransaction = _dbContext.Database.BeginTransaction())
            {
                try
                {
                    Models.Report _report;
                    if (WindowsMod == Mod.Add)
                    {
                        // The trimmed name is written back to the box. Fewer than four characters,
                        // such as "abc", is rejected.
                        TxtName.Text = TxtName.Text.Trim();
                        if (TxtName.Text.Length < 4)
                            throw new Exception("نام گزارش را وارد کنید");

                        // اعتبارسنجی نام فایل! (اختیاری)
                        if (!TxtFileName.Text.EndsWith(".mrt", StringComparison.OrdinalIgnoreCase))
                        {
                            // A file name without .mrt is only logged to the console and does not
                            // stop the save.
                            Console.WriteLine("نام فایل باید با .mrt تمام شود.");
                        }

                        // A clash on either the name or the file name blocks the add.
                        _report = _dbContext.Reports.FirstOrDefault(c => c.Name == TxtName.Text || c.FileName == TxtFileName.Text);
                        if (_report != null)
                        {
                            throw new Exception("نام یا نام فایل گزارش تکراری است");
                        }

                        // A query box that is blank after trimming is stored as null.
                        _report = new Models.Report()
                        {
                            Name = TxtName.Text,
                            FileName = TxtFileName.Text,
                            GroupName = GroupName,
                            ReportRow = _TxtReportRow.getIntValue(),
                            Sequence = _TxtSequence.getIntValue(),
                            IsReciept = ChkReceipt.IsChecked == true,
                            Inspection = Chk_Receipt_Inspection.IsChecked == true,
                            ShowPrintPreview = ChkShowPrintPreview.IsChecked == true,
                            SqlQuery = string.IsNullOrEmpty(TxtSqlQueryJson.Text.Trim()) ? null : TxtSqlQueryJson.Text.Trim()
                        };
                        _dbContext.Reports.Add(_report);
                        _dbContext.SaveChanges();
                    }
                    else
                    {
                        // Edit mode skips the length and duplicate checks and overwrites every
                        // field of the reloaded row.
                        _report = _dbContext.Reports.FirstOrDefault(c => c.Id == myReport.Id);
                        _report.Name = TxtName.Text;
                        _report.FileName = TxtFileName.Text;
                        _report.GroupName = GroupName;
                        _report.Sequence = _TxtSequence.getIntValue();
                        _report.ReportRow = _TxtReportRow.getIntValue();
                        _report.ShowPrintPreview = ChkShowPrintPreview.IsChecked == true;
                        _report.IsReciept = ChkReceipt.IsChecked == true;
                        _report.Inspection = Chk_Receipt_Inspection.IsChecked == true;
                        _report.SqlQuery = string.IsNullOrEmpty(TxtSqlQueryJson.Text.Trim()) ? null : TxtSqlQueryJson.Text.Trim();
                        _dbContext.SaveChanges();
                    }
                    // Commits only after SaveChanges succeeded, so DialogResult true means the row
                    // is stored.
                    _dbContextTransaction.Commit();
                    this.DialogResult = true;
                    Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWin();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _dbContext = new ApplicationDbContext();
            SetControlBackColorIsFocused SetControlBackColorIsFocused = new SetControlBackColorIsFocused();
            SetControlBackColorIsFocused.SetControlBackColor(this);
            TxtName.Focus();
        }
        #region WindowEvents
        /// <summary>
        /// Enter moves focus forward, or backward with Shift, and Escape asks to close.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    UIElement element = Keyboard.FocusedElement as UIElement;
                    // Buttons and the DataGrid keep Enter for their own handling.
                    if (element == null || element is Button || element is DataGrid)
                        return;

                    if (element is ListBoxItem)
                    {
                        e.Handled = false;
                        return;
                    }
                    // Enter is marked handled only when focus actually moved, so otherwise the
                    // control still receives it.
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        if (element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                            e.Handled = true;
                    }
                    else if (element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
                        e.Handled = true;
                    break;
                case Key.Escape:
                    CloseWin();
                    break;
            }
        }

        /// <summary>
        /// Asks for confirmation with Yes as the default, and closes only on Yes.
        /// </summary>
        private void CloseWin()
        {
            MessageBoxResult result = MessageBox.Show("آیا از بستن فرم مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
            if (result == MessageBoxResult.Yes)
            {
                Close();
            }
        }
        #endregion
    }
}
