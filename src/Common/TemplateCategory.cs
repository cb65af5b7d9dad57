namespace TozinProject.Common
{
    /// <summary>
    /// SmsTemplate.Category: 1 empty, 2 full, 3 special (dry sale), 4 concrete.
    /// </summary>
    public enum TemplateCategory
    {
        فروش_خشک = 3,
        بتن = 4,
    }
}
