namespace TozinProject.Common
{
    /// <summary>
    /// Outcomes of a send, as stored in sms.SmsStatus (0 waiting and 2 expired are set in SQL).
    /// </summary>
    public enum SmsStatus
    {
        Sent = 1,
        Failed = 3,
    }
}
