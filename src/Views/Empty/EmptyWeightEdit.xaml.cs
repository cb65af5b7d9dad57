/*
 * Edits one empty weighing, given by its id. On load it checks permission, applies the configured
 * background, creates the weight and oft number helpers, and fills the fields from the Empties
 * row. Accept sends the edited values to EditEmpty. The helpers exist only after a load that
 * passed the permission check.
 */
using System.Windows;
using TozinProject.Data;
using TozinProject.DTOs.Requests.Weighing.Empty;
using TozinProject.Helpers;

namespace TozinProject.Views.Empty
{
    /// <summary>
    /// Edits the date, weight, driver and oft of an empty weighing through Empty.EditEmpty.
    /// </summary>
    public partial class WinEmptyWeightEdit : Window
    {
        private readonly int EmptyId;
        private TextBoxFormatNumberHelper _TxtEmptyWeight;
        private TextBoxFormatNumberHelper _TxtOft;

        public WinEmptyWeightEdit(int emptyId)
        {
            InitializeComponent();
            EmptyId = emptyId;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Either the manager flag or the empty-weight edit permission lets the window open.
            // Otherwise it closes before the helpers are created.
            if (!AppConfiguration.myPermissions.ChkManager && !AppConfiguration.myPermissions.ChkEmptyweightEdit)
            {
                MessageBox.Show("شما دسترسی به این صفحه را ندارید");
                this.Close();
                return;
            }
            if (!string.IsNullOrEmpty(AppConfiguration.mySetting.ColorPickerBackColorEmpty))
                this.Background = App.ConvertStringToBrush(AppConfiguration.mySetting.ColorPickerBackColorEmpty);

            _TxtEmptyWeight = new TextBoxFormatNumberHelper(TxtEmptyWeight, "'", 3, 0);
            _TxtOft = new TextBoxFormatNumberHelper(TxtOft, "'", 3, 0);
            // A short-lived context is used only for reading. First requires a row with this id
            // and throws if there is none.
            using (var _dbContext = new ApplicationDbContext())
            {
                var empty = _dbContext.Empties.First(x => x.Id == EmptyId);
                TxtEmptyDate.setCurrentDateTime(empty.CreatedAt);
                _TxtEmptyWeight.setValue(empty.Weight);
                TxtDriver.Text = empty.Driver;
                _TxtOft.setValue(empty.Oft);
            }
            new SetControlBackColorIsFocused().SetControlBackColor(this);
            App.SetFocusToFirstEnabledControlByTabIndex(this);
        }

        private async void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The driver is trimmed, and both numbers are read back through the same helpers
                // that displayed them.
                await new UseCases.Weighing.Empty().EditEmpty(new EmptyForEditDTO
                {
                    EmptyId = EmptyId,
                    EmptyDateTime = TxtEmptyDate.getMiladiDateTime(),
                    EmptyWeight = _TxtEmptyWeight.getDecimalValue(),
                    Driver = TxtDriver.Text.Trim(),
                    Oft = _TxtOft.getDecimalValue()
                });
                // Setting DialogResult closes a window opened with ShowDialog. On failure the
                // message is shown and the window stays open.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
