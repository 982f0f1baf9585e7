/*
 * Entity for one evaluation form question: its text, required flags, answer type, control count
 * and sort order, plus the items it offers as choices.
 */
using System.Collections.Generic;
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;
using static Conference.Shared.Helpers.EnumsHelper;

namespace Conference.Shared.Model
{
    public class EvaluationFormQuestion : BaseEntity
    {
        public int EvaluationFormQuestionID { get; set; }

        public string QuestionText { get; set; }

        public bool IsRequired { get; set; }

        /// <summary>
        /// Kept separate from IsRequired; the code here does not combine the two.
        /// </summary>
        public bool IsOnlyOneRequired { get; set; }

        public EvaluationFormQuestionType QuestionType { get; set; }

        public int ControlCount { get; set; }
        public int RecordOrder { get; set; }

        public List<EvaluationFormQuestionItem> EvaluationFormQuestionItems { get; set; }
    }
}
