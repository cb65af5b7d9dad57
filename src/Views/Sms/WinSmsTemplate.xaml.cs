using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TozinProject.Common;
using TozinProject.Data;
using TozinProject.Helpers;
using TozinProject.Models;

namespace TozinProject.Views.Sms
{
    /// <summary>
    /// Adds an SMS template, or edits the given one. Only an active template of category 3
    /// (فروش_خشک) is read when a message is queued.
    /// </summary>
    public partial class WinSmsTemplate : Window
    {
        private enum Mod { Add, Edit }
        private Mod WindowsMod;
        private ApplicationDbContext _dbContext;
        private SmsTemplate mySmsTemplate;

        public WinSmsTemplate()
        {
            InitializeComponent();
            WindowsMod = Mod.Add;
            ChkTemplateStatus.IsChecked = true;
        }
        public WinSmsTemplate(SmsTemplate smsTemplate)
        {
            InitializeComponent();
            WindowsMod = Mod.Edit;
            mySmsTemplate = smsTemplate;
            Title = "ویرایش قالب " + mySmsTemplate.TemplateName;
            TxtTemplateName.Text = mySmsTemplate.TemplateName;
            TxtTemplateCode.Text = mySmsTemplate.TemplateCode;
            // Tags are strings, so the category is matched as text; no category selects nothing.
            CmbCategory.SelectedValue = mySmsTemplate.Category?.ToString();
            ChkTemplateStatus.IsChecked = mySmsTemplate.TemplateStatus == (int)TemplateStatusEnum.Active;
            TxtTemplateParameter.Text = mySmsTemplate.TemplateParameter;
            TxtFullContentMessageText.Text = mySmsTemplate.FullContentMessageText;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetControlBackColorIsFocused setControlBackColor = new SetControlBackColorIsFocused();
            setControlBackColor.SetControlBackColor(this);
            TxtTemplateName.Focus();
        }
        /// <summary>
        /// Enter moves to the next field, except in the multi-line boxes and on buttons, where it
        /// keeps its own role; Escape cancels.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var focusedElement = Keyboard.FocusedElement as UIElement;
            switch (e.Key)
            {
                case Key.Enter:
                    if (focusedElement == null || focusedElement is Button || focusedElement is ListBoxItem
                        || (focusedElement is TextBox textBox && textBox.AcceptsReturn))
                        return;
                    var direction = Keyboard.Modifiers == ModifierKeys.Shift ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next;
                    if (focusedElement.MoveFocus(new TraversalRequest(direction)))
                        e.Handled = true;
                    break;
                case Key.Escape:
                    this.DialogResult = false;
                    this.Close();
                    break;
            }
        }
        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TxtTemplateName.Text.Trim().Length == 0)
                    throw new Exception("نام قالب را وارد کنید");
                // A fresh context per save, so a failed save leaves nothing tracked for the next.
                _dbContext = new ApplicationDbContext();
                SmsTemplate record;
                if (WindowsMod == Mod.Add)
                {
                    record = new SmsTemplate();
                    _dbContext.SmsTemplates.Add(record);
                }
                else
                {
                    record = _dbContext.SmsTemplates.FirstOrDefault(c => c.SmsId == mySmsTemplate.SmsId)
                        ?? throw new Exception("قالب پیامک یافت نشد");
                }
                record.TemplateName = TxtTemplateName.Text.Trim();
                record.TemplateCode = TxtTemplateCode.Text.Trim();
                record.Category = CmbCategory.SelectedValue == null ? null : Convert.ToInt32(CmbCategory.SelectedValue);
                record.TemplateStatus = ChkTemplateStatus.IsChecked == true ? (int)TemplateStatusEnum.Active : 0;
                record.TemplateParameter = TxtTemplateParameter.Text;
                record.FullContentMessageText = TxtFullContentMessageText.Text;
                _dbContext.SaveChanges();
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
