using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using TozinProject.Helpers.MappingProfile;
using System.Threading;
using System.Windows.Shapes;

namespace TozinProject;

public partial class App : Application
{
    public static Ellipse? MainWindow_LEDSendDataToServer;
    public static Ellipse? MainWindow_LEDSmSModem;

    public static IMapper Mapper { get; private set; }
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // استفاده از کانفیگ به جای Initialize
        var config = new MapperConfiguration(cfg =>
        {
            cfg.AddProfile<MappingProfile>();
        });

        // Mapper stays null until this runs; the StartupUri login window is created only after
        // OnStartup returns.
        Mapper = config.CreateMapper();
        var culture = new CultureInfo("en-US");
        // This thread and every thread started later use the same culture.
        Thread.CurrentThread.CurrentCulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }

    ////////////////////کمک میکند که در یک بازه زمانی مشخص فیلتر کنم

    public static DateTime? FromDateTime { get; set; }
    public static DateTime? ToDateTime { get; set; }

    ///تبدیل استرینگ به  Brush در WPF
    public static Brush ConvertStringToBrush(string colorString)
    {
        if (string.IsNullOrEmpty(colorString))
            throw new ArgumentException("رنگ ورودی نمی‌تواند خالی باشد.");

        // Only 7 or 9 characters pass, so every Substring below stays in range; "#FFF" is
        // rejected.
        if (!colorString.StartsWith("#") || (colorString.Length != 9 && colorString.Length != 7))
            throw new FormatException("فرمت رنگ ورودی نادرست است. باید به صورت #AARRGGBB یا #RRGGBB باشد.");

        try
        {
            Color color;

            if (colorString.Length == 9)
            {
                // فرمت #AARRGGBB
                byte alpha = Convert.ToByte(colorString.Substring(1, 2), 16);
                byte red = Convert.ToByte(colorString.Substring(3, 2), 16);
                byte green = Convert.ToByte(colorString.Substring(5, 2), 16);
                byte blue = Convert.ToByte(colorString.Substring(7, 2), 16);
                // "#80FF0000" gives alpha 128, red 255, green and blue 0: a half-transparent red.
                color = Color.FromArgb(alpha, red, green, blue);
            }
            else
            {
                // فرمت #RRGGBB
                byte red = Convert.ToByte(colorString.Substring(1, 2), 16);
                byte green = Convert.ToByte(colorString.Substring(3, 2), 16);
                byte blue = Convert.ToByte(colorString.Substring(5, 2), 16);
                // FromRgb makes the colour fully opaque, alpha 255.
                color = Color.FromRgb(red, green, blue);
            }

            return new SolidColorBrush(color);
        }
        catch (Exception ex)
        {
            // Invalid hex digits such as "#GG0000" end up here, wrapped with the conversion error
            // as the inner exception.
            throw new InvalidOperationException("خطا در تبدیل رشته به Brush.", ex);
        }
    }


    //برای کپی تابع زیر در هر نمایی که نیاز دارید فقط لازم است به موقع فراخوانی کنید
    public static void SetFocusToFirstEnabledControlByTabIndex(DependencyObject parent)
    {
        // پیدا کردن تمام کنترل‌ها به صورت بازگشتی
        var controls = FindAllControls(parent)
                        .Where(control => control.IsEnabled && control.Focusable)
                        .OrderBy(control => control.TabIndex)
                        .ToList();

        // بررسی اینکه آیا لیست خالی نیست
        if (controls.Any())
        {
            // برداشتن اولین کنترل فعال با کمترین Tab Index
            controls.First().Focus();
        }
    }

    /// <summary>
    /// جستجوی بازگشتی برای پیدا کردن همه کنترل‌ها
    /// </summary>
    private static IEnumerable<Control> FindAllControls(DependencyObject parent)
    {
        // Depth-first walk: each child is yielded before its own descendants, and the parent
        // itself is never yielded. Because OrderBy is stable, controls sharing a TabIndex keep
        // this tree order.
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);

            if (child is Control control)
            {
                yield return control;
            }

            // جستجوی بازگشتی در فرزندان
            foreach (var grandChild in FindAllControls(child))
            {
                yield return grandChild;
            }
        }
    }

}
