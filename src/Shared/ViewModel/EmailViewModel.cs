namespace Conference.Shared.ViewModel
{
    /// <summary>
    /// Request to email one delegate.
    /// </summary>
    public class EmailViewModel
    {
        /// <summary>
        /// ID of delegate to whom he wants to send email.
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// Message of email.
        /// </summary>
        public string Message { get; set; }
    }
}
