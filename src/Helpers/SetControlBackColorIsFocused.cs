/*
 * Gives text boxes, check boxes, combo boxes and password boxes under a root element a highlight
 * background while they have keyboard focus. A visual-tree walk finds the controls and subscribes
 * focus handlers. On focus, the handler paints the control with the brush from the
 * ActivFieldColorPicker setting, or a fixed color when that setting is empty, and a text box also
 * selects all its text. On losing focus, the background becomes white.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace TozinProject.Helpers;
public class SetControlBackColorIsFocused
{
    /// <summary>
    /// The walk sees only elements already in the visual tree, so call this after the root has been
    /// laid out. Each call subscribes the handlers again.
    /// </summary>
    public void SetControlBackColor(FrameworkElement rootElement)
    {
        foreach (var control in GetVisualChildren<Control>(rootElement))
        {
            if (control is TextBox || control is CheckBox || control is ComboBox || control is PasswordBox)
            {
                control.GotFocus += control_GotFocus;
                control.LostFocus += control_LostFocus;
            }
        }
    }

    private void control_GotFocus(object sender, RoutedEventArgs e)
    {
        if (sender is Control control)
        {
            // A null or empty setting takes this branch, which sets Background on the control
            // itself, combo boxes included.
            if (AppConfiguration.mySetting.ActivFieldColorPicker == null || AppConfiguration.mySetting.ActivFieldColorPicker == "")
                control.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF00FFFF"));
            else
            {
                var brush = App.ConvertStringToBrush(AppConfiguration.mySetting.ActivFieldColorPicker);

                // A combo box shows its text through the PART_EditableTextBox template part, so
                // the brush goes on that inner text box instead.
                if (control is ComboBox comboBox)
                {
                    SetComboBoxTextBoxBackground(comboBox,brush);
                }
                else
                {
                    control.Background = brush;
                }
            }

            if (control is TextBox)
            {
                ((TextBox)control).SelectAll();
            }
        }

    }


    private void control_LostFocus(object sender, RoutedEventArgs e)
    {
        if (sender is Control control)
        {
            control.Background = Brushes.White;
        }
    }

    /// <summary>
    /// The method first applies the template and colors the inner text box at once. If there is no
    /// template yet, or the part is not found, it retries at Loaded priority on the dispatcher,
    /// after the template has been built.
    /// </summary>
    private void SetComboBoxTextBoxBackground(ComboBox comboBox, Brush brush)
    {
        if (comboBox.Template != null)
        {
            comboBox.ApplyTemplate();
            var textBox = comboBox.Template.FindName("PART_EditableTextBox", comboBox) as TextBox;
            if (textBox != null)
            {
                textBox.ApplyTemplate();
                textBox.Style = null;
                textBox.Background = brush;
                return;
            }
        }

        comboBox.Dispatcher.InvokeAsync(() =>
        {
            comboBox.ApplyTemplate();
            var textBox = comboBox.Template.FindName("PART_EditableTextBox", comboBox) as TextBox;
            if (textBox != null)
            {
                textBox.Style = null;
                textBox.Background = brush;
            }
        }, DispatcherPriority.Loaded);
    }


    /// <summary>
    /// A lazy, depth-first, pre-order walk. A matching element is yielded before its own
    /// descendants, and those descendants are searched too. A null root yields nothing.
    /// </summary>
    private IEnumerable<T> GetVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
    {
        if (depObj != null)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                if (child is T && child != null)
                {
                    yield return (T)child;
                }
                foreach (var childOfChild in GetVisualChildren<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }
    }





}
