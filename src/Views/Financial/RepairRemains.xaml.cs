/*
 * Runs a repair of stored remains over a chosen date range. On Accept it reads the two date
 * controls and picks one of two FinancialDetailRepair routines by the index of CmbType. It awaits
 * that routine and reports the outcome in a message box. Loading hooks focus colouring onto the
 * controls, and a window-level key handler makes Enter move focus between fields and Escape close
 * the window.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using TozinProject.Helpers;
using TozinProject.UseCases.Financial;

namespace TozinProject.Views.Financial
{
    /// <summary>
    /// Interaction logic for RepairRemains.xaml
    /// </summary>
    public partial class RepairRemains : Window
    {
        public RepairRemains()
        {
            InitializeComponent();
        }
          private void Window_Loaded(object sender, RoutedEventArgs e)
          {
               // Hands the whole window to the helper once it has loaded, so every control it
               // walks already exists.
               SetControlBackColorIsFocused setControlBackColorIsFocused = new();
               setControlBackColorIsFocused.SetControlBackColor(this);
          }
          private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
          {
               // This is null when focus is on nothing or on something that is not a UIElement,
               // and the Enter branch then leaves the key alone.
               var focusedControl = Keyboard.FocusedElement as System.Windows.UIElement;

               switch (e.Key)
               {
                    case Key.Escape:
                         Close();
                         break;
                    case Key.Enter:
                         // Buttons and grids keep their own Enter behaviour, so the key is not
                         // consumed and they still receive it.
                         if (focusedControl == null || focusedControl is System.Windows.Controls.Button || focusedControl is System.Windows.Controls.DataGrid)
                              break;
                         if (focusedControl is ListBoxItem)
                         {
                              e.Handled = false;
                              break;
                         }
                         // Shift+Enter moves focus backwards. Handled is set only when a move
                         // actually happened, so at the end of the tab order the key passes
                         // through.
                         if (Keyboard.Modifiers == ModifierKeys.Shift)
                         {
                              if (focusedControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                                   e.Handled = true;
                              break;
                         }
                         if (focusedControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
                              e.Handled = true;
                         break;
                    default:
                         break;
               }
          }

          private async void BtnAccept_Click(object sender, RoutedEventArgs e)
          {
            try
            {            
                // Both bounds are read before any repair starts, so an exception from the date
                // controls also lands in the catch below.
                var beginDateTime = FromDateTime .getMiladiDateTime();  
                var endDateTime = ToDateTime .getMiladiDateTime();   
                var financialDetailRepair = new FinancialDetailRepair();

                // Index 0 repairs financial account remains, and index 1 repairs customer remains
                // with their opposite remains. Both get null as the first argument and the same
                // date range.
                switch (CmbType.SelectedIndex)
                {
                    case 0:
                        await financialDetailRepair.RepairFinancialAccountRemain(null,
                                                                                beginDateTime,
                                                                                endDateTime);
                        break;
                    case 1:
                        await financialDetailRepair.RepairCustomerRemainAndOppositeRemain(null,
                                                                                        beginDateTime,
                                                                                        endDateTime);
                        break;
                }
                // Any exception from the awaited repair skips this line; its message is shown
                // instead and the window stays open.
                MessageBox.Show("باز سازی با موفقیت انجام شده");


            }
            catch (System.Exception ex)
            {
                 MessageBox.Show(ex.Message);
            }
          }

          private void BtnCancel_Click(object sender, RoutedEventArgs e)
          {
               // Cancel reports false to a ShowDialog caller, unlike Escape above, which closes
               // without setting DialogResult.
               this.DialogResult = false;
               Close();
          }             
    }
}
