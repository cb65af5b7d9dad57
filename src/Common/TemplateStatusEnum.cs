/*
 * Holds the values of SmsTemplate.TemplateStatus, of which only Active is named.
 */
namespace TozinProject.Common
{
    /// <summary>
    /// SmsTemplate.TemplateStatus.
    /// </summary>
    public enum TemplateStatusEnum
    {
        Active = 1,
    }
}
