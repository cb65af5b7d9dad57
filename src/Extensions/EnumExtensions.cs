using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace TozinProject.Extensions;

public static class EnumExtensions
{
    /// <summary>
    /// The [Display(Name)] of an enum value, or the value's own name when it has none.
    /// </summary>
    public static string GetDisplayName(this Enum value)
    {
        var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
        return member?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? value.ToString();
    }
}
