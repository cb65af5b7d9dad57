namespace TozinProject.Helpers;

/// <summary>
/// A user's rights, one flag per check box of UserPermissions, stored as JSON under the same names.
/// </summary>
public class PermissionsHelper
{
    public PermissionsHelper() { }

    /// <summary>
    /// Sets every flag to the given value.
    /// </summary>
    public PermissionsHelper(bool all)
    {
        foreach (var property in GetType().GetProperties().Where(p => p.PropertyType == typeof(bool)))
            property.SetValue(this, all);
    }

    public bool ChkManager { get; set; }
    public bool ChkSeting { get; set; }
    public bool ChkEmptyweightNew { get; set; }
    public bool ChkEmptyweightEdit { get; set; }
    public bool ChkEmptyweightDelete { get; set; }
    public bool ChkEmptyweightReport { get; set; }
    public bool ChkFullWeightNew { get; set; }
    public bool ChkFullWeightEdit { get; set; }
    public bool ChkFullWeightDelete { get; set; }
    public bool ChkFullWeightReport { get; set; }
    public bool ChkFullSpecialWeightNew { get; set; }
    public bool ChkFullSpecialWeightEdit { get; set; }
    public bool ChkFullSpecialWeightDelete { get; set; }
    public bool ChkFullSpecialWeightReport { get; set; }
    public bool ChkBetonNew { get; set; }
    public bool ChkBetonEdit { get; set; }
    public bool ChkBetonDelete { get; set; }
    public bool ChkBetonReport { get; set; }
    public bool ChkFinancialDetailNew { get; set; }
    public bool ChkFinancialDetailEdit { get; set; }
    public bool ChkFinancialDetailDelete { get; set; }
    public bool ChkFinancialDetailReport { get; set; }
    public bool ChkMachineTypeNew { get; set; }
    public bool ChkMachineTypeEdit { get; set; }
    public bool ChkMachineTypeDelete { get; set; }
    public bool ChkCustomerNew { get; set; }
    public bool ChkCustomerEdit { get; set; }
    public bool ChkCustomerDelete { get; set; }
    public bool ChkProductNew { get; set; }
    public bool ChkProductEdit { get; set; }
    public bool ChkProductDelete { get; set; }
}

/// <summary>
/// The same flags under the name the seed uses; new MyPermission(true) grants every right.
/// </summary>
public class MyPermission : PermissionsHelper
{
    public MyPermission(bool all) : base(all) { }
}
