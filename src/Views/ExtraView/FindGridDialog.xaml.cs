/*
 * A search dialog that turns the text in its boxes into a filter dictionary and hands it to the
 * caller through OnSearchChanged. The report type given to the constructor decides which key names
 * some boxes map to, because each list type names its columns differently. The TextChanged handler
 * rebuilds the whole dictionary from scratch on every change, so the caller always receives the
 * full current filter. Pressing Escape closes the window, and loading it applies the shared
 * focus-colour helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using TozinProject.Common;
using TozinProject.Helpers;

namespace TozinProject.Views.ExtraView
{
    public partial class FindGridDialog : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region Properties

        private List<object> data;

        /// <summary>
        /// Each call receives a complete filter. A field that is missing from the dictionary means
        /// its box is blank.
        /// </summary>
        public System.Action<Dictionary<string, string>> OnSearchChanged { get; set; }
        public System.Action<string, string> OnSearchTextChanged { get; set; }

        /// <summary>
        /// Set once in the constructor. TxtSearch_TextChanged reads it to choose key names for the
        /// customer, plate, driver and row boxes.
        /// </summary>
        private TozinReportFormType _TozinReportFormType;
        public ObservableCollection<DataGridColumn> myColumns { get; set; }

        #endregion 
        public FindGridDialog(
            ObservableCollection<DataGridColumn> myColumns, TozinReportFormType tozinReportFormType
        )
        {
            InitializeComponent();
            _TozinReportFormType = tozinReportFormType;
            
            // Pointing DataContext at the window itself lets bindings in its markup resolve
            // against this instance's properties.
            DataContext = this;
        }

        /// <summary>
        /// Window_Loaded => رنگ و فوکوس پنجره را تنظیم می کند.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetControlBackColorIsFocused controlBackColorIsFocused = new SetControlBackColorIsFocused();
            controlBackColorIsFocused.SetControlBackColor(this);
        }

        /// <summary>
        /// OnPropertyChanged => اطلاع رسانی تغییر خاصیت
        /// </summary>
        /// <param name="propertyName"></param>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes this a no-op when nothing has subscribed.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Window_PreviewKeyDown => با فشردن کلید Escape
        /// پنجره را ببند.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // PreviewKeyDown tunnels from the window down, so Escape closes the dialog even when a
            // focused child control would otherwise handle the key.
            if (e.Key == System.Windows.Input.Key.Escape)
                this.Close();
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A new dictionary is built on every change, so a box that was cleared simply drops
            // its key instead of leaving a stale entry.
            Dictionary<string, string> filter = new Dictionary<string, string>();

            // Whitespace-only input counts as empty and adds no key. Other text is passed as
            // typed, without trimming.
            // The keys are the list DTOs' property names: EmptyDTO and FullDTO name the customer
            // Customers_Name, and FullDTO names the plate Number.
            bool emptyOrFull = _TozinReportFormType == TozinReportFormType.Empty || _TozinReportFormType == TozinReportFormType.Full;
            if (!string.IsNullOrWhiteSpace(CustomerName.Text))
                filter[emptyOrFull ? "Customers_Name" : "CustomerName"] = CustomerName.Text;

            if (!string.IsNullOrWhiteSpace(CustomerCode.Text))
                filter["CustomerCode"] = CustomerCode.Text;

            // For example, with the Full type and "12" typed here the entry is {"Number":"12"},
            // while every other type gets {"MachinNumber":"12"}.
            if (!string.IsNullOrWhiteSpace(MachinNumber.Text))
                filter[_TozinReportFormType == TozinReportFormType.Full ? "Number" : "MachinNumber"] = MachinNumber.Text;


            // The driver key depends on the report type. FullSpecial uses FullSpecialDriver, Full
            // uses FullDriver, Beton uses Driver, and every other type uses Empties_Driver.
            if (!string.IsNullOrWhiteSpace(FullDriver.Text))
            {
                if (_TozinReportFormType == TozinReportFormType.FullSpecial)
                    filter["FullSpecialDriver"] = FullDriver.Text;
                // پر
                else if (_TozinReportFormType == TozinReportFormType.Full)
                    filter["FullDriver"] = FullDriver.Text;
                else if (_TozinReportFormType == TozinReportFormType.Beton)
                    filter["Driver"] = FullDriver.Text;
                // خالی
                else
                    filter["Empties_Driver"] = FullDriver.Text;
            }

            if (!string.IsNullOrWhiteSpace(ProductName.Text))
                filter["ProductName"] = ProductName.Text;

            if (!string.IsNullOrWhiteSpace(ProductCode.Text))
                filter["ProductCode"] = ProductCode.Text;

            if (!string.IsNullOrWhiteSpace(TakhliehAddress.Text))
                filter["TakhliehAddress"] = TakhliehAddress.Text;

            if (!string.IsNullOrWhiteSpace(Comment.Text))
                filter["Comment"] = Comment.Text;

            if (!string.IsNullOrWhiteSpace(FullRow.Text))
            {
                // The default branch uses the same key as Full. For example, with the Beton type
                // and "5" typed the entry is {"BetonRow":"5"}, while Empty also yields "FullRow".
                switch(_TozinReportFormType)
                {
                    case TozinReportFormType.FullSpecial:
                        filter["FullSpecialRow"] = FullRow.Text;
                        break;
                    case TozinReportFormType.Full:
                        filter["FullRow"] = FullRow.Text;
                        break;
                    case TozinReportFormType.Beton:
                        filter["BetonRow"] = FullRow.Text;
                        break;
                    default:
                        filter["FullRow"] = FullRow.Text;
                        break;
                }
            }


            if (!string.IsNullOrWhiteSpace(ReceiptAccountNames.Text))
                filter["ReceiptAccountNames"] = ReceiptAccountNames.Text;

            // This is invoked even when every box is blank, and then the dictionary is empty. With
            // the Empty type and only "abc" in CustomerName, the subscriber receives
            // {"Customers_Name":"abc"}.
            OnSearchChanged?.Invoke(filter);
        }


    }
}
