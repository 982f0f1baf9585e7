namespace Conference.Shared.ViewModel
{
    /// <summary>
    /// Answers to one feedback entry: five numeric answers, plus free text when the form allows it.
    /// </summary>
    public class FeedbackResultViewModel
    {
        /// <summary>
        /// ID of feedback.
        /// </summary>
        public int FeedbackID { get; set; }

        /// <summary>
        /// Answer 1.
        /// </summary>
        public int Answer1 { get; set; }

        /// <summary>
        /// Answer 2.
        /// </summary>
        public int Answer2 { get; set; }

        /// <summary>
        /// Answer 3.
        /// </summary>
        public int Answer3 { get; set; }

        /// <summary>
        /// Answer 4.
        /// </summary>
        public int Answer4 { get; set; }

        /// <summary>
        /// Answer 5.
        /// </summary>
        public int Answer5 { get; set; }

        /// <summary>
        /// Custom answer (if custom answer is available).
        /// </summary>
        public string AnswerCustom { get; set; }
    }
}
