/*
 * Shows the financial movements of one account or one customer over a date range, and prints
 * selected rows through stored reports. Each data constructor keeps the range in Gregorian and
 * Persian "yyyy-MM-dd" form, records one extra report variable, and builds a
 * FinancialDetailFilterDTO. LoadData then sends that filter to FinancialDetailRepair and binds the
 * result to the grid through MyDataGridHelper. The show-deleted checkbox sets a flag that is
 * copied into the filter before each reload. On load, the window gets the user id from JwtHelper,
 * restores the grid layout, and fills the print dropdown with the FinancialDetail reports plus a
 * management entry, each item holding the Action to run in its Tag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TozinProject.DTOs.Requests.Financial;
using TozinProject.DTOs.Responses.Customer;
using TozinProject.DTOs.Responses.Financial;
using TozinProject.Enums;
using TozinProject.Models;
using TozinProject.UseCases.Financial;
using TozinProject.Helpers;
using System.Linq;
using System.Data;
using Dapper;
using Microsoft.IdentityModel.Tokens;
using System.Threading.Tasks;
using TozinProject.Data;
using Microsoft.EntityFrameworkCore;
using System.Windows.Media;
using TozinProject.Controls;
using TozinProject.Views.ExtraView;
using System.Security;
using TozinProject.Models.Financial;
using TozinProject.Views.Report;

namespace TozinProject.Views.Financial
{
    public partial class FinancialDetailList: Window
    {
        private ApplicationDbContext _dbContext = new ApplicationDbContext();
        private int UserId = 0;
        /// <summary>
        /// Used by every LoadData call to run the current filter.
        /// </summary>
        private FinancialDetailRepair financialDetailRepair = new FinancialDetailRepair();
        MyDataGridHelper<FinancialDetailDTO> MDG;
        /// <summary>
        /// Persian-calendar dates passed to the report helper and to ReportList as the report's
        /// from/to values.
        /// </summary>
        private string PersianFromDate;
        private string PersianToDate;
        private DateTime enFromDate;
        private DateTime enToDate;
        private GroupNameReport ReportGroupName = GroupNameReport.FinancialDetail;
        private bool _ShowDeletedRows = false;
        /// <summary>
        /// Stays null until a data constructor runs, which makes LoadData return without loading
        /// anything.
        /// </summary>
        private FinancialDetailFilterDTO _FinancialDetailFilterDTO;
        /// <summary>
        /// Set only by the customer constructor; Report_Clicked passes the extra report variables
        /// only when it is set.
        /// </summary>
        CustomerDTO? customerModel = null;
        /// <summary>
        /// Holds one dictionary, keyed "AccountName" or "CustomerName" depending on the constructor
        /// used.
        /// </summary>
        private List<Dictionary<string, string>> ExtraVariablesReport = null!;
        public FinancialDetailList(TozinProject.Models.Financial.FinancialAccount financialAccount, DateTime fromDate, DateTime toDate)
        {
            InitializeComponent();

            Title = "گردش مالی " + financialAccount.Name;

            enFromDate = fromDate;
            enToDate = toDate;
            // PersianDate converts the Gregorian date to its Persian-calendar date string for
            // display in reports.
            PersianFromDate = PersianDate.Parse(fromDate).ToString("yyyy-MM-dd");
            PersianToDate = PersianDate.Parse(toDate).ToString("yyyy-MM-dd");

            ExtraVariablesReport = new List<Dictionary<string, string>>();
            ExtraVariablesReport.Add(new Dictionary<string, string> { { "AccountName", financialAccount.Name } });
            // The query starts in the constructor, before Window_Loaded; because LoadData is async
            // void, rows may arrive after the window has loaded.
            FinancialAccountQuery(financialAccount.Id, fromDate, toDate);
        }
        public FinancialDetailList(CustomerDTO customer, DateTime fromDate, DateTime toDate)
        {
            InitializeComponent();
            customerModel = customer;
            Title = "گردش مالی " + customer.Name;

            enFromDate = fromDate;
            enToDate = toDate;
            PersianFromDate = PersianDate.Parse(fromDate).ToString("yyyy-MM-dd");
            PersianToDate = PersianDate.Parse(toDate).ToString("yyyy-MM-dd");

            ExtraVariablesReport = new List<Dictionary<string, string>>();
            ExtraVariablesReport.Add(new Dictionary<string, string> { { "CustomerName", customerModel.Name } });
            CustomerQuery(customer.UId, fromDate, toDate);
        }
        public FinancialDetailList()
        {
            InitializeComponent();
        }

        private void CustomerQuery(Guid customerUId, DateTime fromDate, DateTime toDate)
        {
            // Customer mode filters by customer UId with no account id and asks for page 0 with
            // page size 1000.
            _FinancialDetailFilterDTO = new FinancialDetailFilterDTO
            {
                CustomerUId = customerUId,
                FinancialAccountId = null,
                FromDate = fromDate,
                ToDate = toDate,
                PageNumber = 0,
                PageSize = 1000
            };

            LoadData();
        }

        private void FinancialAccountQuery(int financialAccountId, DateTime fromDate, DateTime toDate)
        { 
            // Account mode is the mirror image: account id set and customer UId null.
            _FinancialDetailFilterDTO = new FinancialDetailFilterDTO
            {
                CustomerUId = null,
                FinancialAccountId = financialAccountId,
                FromDate = fromDate,
                ToDate = toDate,
                PageNumber = 0,
                PageSize = 1000
            };

            LoadData();
        }

        public async Task<List<FinancialDetailDTO>> CustomerRecieptPrintQuery(List<int> financialDetailIds)
        {
            // Positive amounts fill BedAmount and negative ones fill BesAmount, both as absolute
            // values; Amount -250 gives BesAmount 250 and BedAmount NULL. RemainStatus takes its
            // label from the sign of OppositeRemain, empty when it is zero, and CreatedAt is split
            // into a date passed through pdate and a separate time column.
            var sql = @"
        SELECT 
            Id,
            IF(Amount > 0, ABS(Amount), NULL) AS BedAmount,
            IF(Amount < 0, ABS(Amount), NULL) AS BesAmount,
            OppositeRemain AS Remain,
            CASE 
                WHEN OppositeRemain = 0 THEN ''
                WHEN OppositeRemain < 0 THEN 'بستانکار'
                WHEN OppositeRemain > 0 THEN 'بدهکار'
            END AS RemainStatus,
            Comment,
            DailyRow,
            DATE_FORMAT(pdate(CreatedAt), '%Y/%m/%d') AS CreatedAt,
            DATE_FORMAT(CreatedAt, '%H:%i:%s') AS TimeAt
        FROM financialdetails
        WHERE Id IN @financialDetailIds";

            // Dapper expands the list parameter used in IN @financialDetailIds into one parameter
            // per Id.
            var parameters = new
            {
                financialDetailIds = financialDetailIds
            };

            // The connection comes from the EF context and is opened and closed by hand around the
            // Dapper query.
            var connection = _dbContext.Database.GetDbConnection();
            connection.Open();
            var result = await connection!.QueryAsync<FinancialDetailDTO>(sql, parameters);
            connection.Close();
            return result.ToList(); 
        }
        /// <summary>
        /// Each call builds a new helper over the fresh rows and reapplies the current search text,
        /// so reloading keeps the search filter. The parameterless constructor sets no filter, so
        /// there is nothing to load.
        /// </summary>
        private async void LoadData()
        {
            if (_FinancialDetailFilterDTO == null)
                return;
            // The flag is copied on every call, so each reload reflects the checkbox's current
            // state.
            _FinancialDetailFilterDTO.ShowDeletedRows = _ShowDeletedRows;
            var FinancialDetailDTOList = await financialDetailRepair.GetFinancialDetailList(_FinancialDetailFilterDTO);

            MDG = new MyDataGridHelper<FinancialDetailDTO>(
                FinancialDetailListDataGrid,
                FinancialDetailDTOList.Data
            );
            MDG.SetSearchTextBox(TxtAllSearch);
            MDG.ApplyFilterAllColumns(TxtAllSearch.Text);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This user id drives both loading and saving of the grid layout.
            JwtHelper jwt = new JwtHelper(_dbContext);
            UserId = jwt.getUserId();

            AppConfiguration.LoadGridConfig(FinancialDetailListDataGrid, UserId);

            // Only reports in this window's group appear in the print dropdown.
            var reports = _dbContext.Reports
                .Where(r => r.GroupName == ReportGroupName)
                .ToList();

            // Each lambda captures its own report, so clicking an item runs Report_Clicked with
            // that report's Id.
            reports
                .ForEach(r => PrintDropDownButton.Items.Add(
                    new ListBoxItem
                    {
                        Content = r.Name,
                        Tag = (Action)(() => Report_Clicked(r.Id))
                    }));

            // The management entry is added last, after all report entries.
            PrintDropDownButton.Items.Add(
        new ListBoxItem
        {
            Content = "مدیریت گزارش ها",
            Tag = (Action)(() => ManageReport_Clicked(ReportGroupName))
        });

            PrintDropDownButton.setContentButtonWithListItemText = false;
            PrintDropDownButton.setListWidthDropDownButton = false;
        }
        public void Report_Clicked(Guid ReportId)
        {
            ReportHelper reportHelper = new ReportHelper();
            // The report data is built only from the grid's selected rows, not from the whole
            // list.
            var dataSet = reportHelper
                .GenerateDsReport(
                    FinancialDetailListDataGrid.SelectedItems,
                    new FinancialDetailDTO());

            reportHelper.setFromAndToDate(PersianFromDate, PersianToDate);
            // Only customer mode passes the extra variables here, so the account name never
            // reaches this path; ManageReport_Clicked passes them in both modes.
            if (customerModel != null)
                reportHelper.setExtraVariables(ExtraVariablesReport);

            reportHelper.StartWinFormsReportApp(dataSet, false, ReportId);
        }
        private void ManageReport_Clicked(GroupNameReport GroupName)
        {
            ReportHelper reportHelper = new ReportHelper();
            var dataSet = reportHelper.GenerateDsReport(FinancialDetailListDataGrid.SelectedItems, new FinancialDetailDTO());

            // ReportList receives the selected rows' data set, the group, the Persian range and
            // the extra variables.
            ReportList ReportWindow = new ReportList(dataSet, GroupName, PersianFromDate!, PersianToDate!, ExtraVariablesReport!);
            ReportWindow.ShowDialog();
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
        private void BtnSaveGridConfig_Click(object sender, RoutedEventArgs e)
        {
            AppConfiguration.SaveGridConfig(FinancialDetailListDataGrid, UserId);
        }
        private void BtnSetFontGrid_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new FontSelectionDialog(FinancialDetailListDataGrid.FontFamily, FinancialDetailListDataGrid.FontSize);
            if (dialog.ShowDialog() == true)
            {
                FinancialDetailListDataGrid.FontFamily = new System.Windows.Media.FontFamily(dialog.SelectedFontFamily);
                FinancialDetailListDataGrid.FontSize = dialog.SelectedFontSize;
            }
        }
        private void ChkShowDeletedRows_Checked(object sender, RoutedEventArgs e)
        {
            _ShowDeletedRows = true;
            // Reloads with the current filter so deleted rows appear at once.
            LoadData();
        }
        private void ChkShowDeletedRows_Unchecked(object sender, RoutedEventArgs e)
        {
            _ShowDeletedRows = false;
            // Reloads so deleted rows are hidden again.
            LoadData();
        }
    }
}
