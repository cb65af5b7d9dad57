namespace TozinProject.Common
{
    /// <summary>
    /// The values of sms.SmsStatus, as the SMS list labels them.
    /// </summary>
    public enum SmsStatusType
    {
        Waiting = 0,
        Sent = 1,
        Cancel = 2,
        Error = 3,
    }
}
