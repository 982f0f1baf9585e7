/*
 * Entity for one selectable item of an evaluation question, with its text.
 */
using Conference.Shared.Infrastructure;

namespace Conference.Shared.Model
{
    public class EvaluationFormQuestionItem : BaseEntity
    {
        public int EvaluationFormQuestionItemID { get; set; }
        public string QuestionItemText { get; set; }
    }
}
