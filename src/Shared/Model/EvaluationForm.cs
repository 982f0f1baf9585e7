/*
 * Entity for an evaluation form with its description, a submitted flag and the questions it
 * contains.
 */
using System.Collections.Generic;
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;

namespace Conference.Shared.Model
{
    public class EvaluationForm : BaseEntity
    {
        public int EvaluationFormID { get; set; }
        public bool IsSubmitted { get; set; }
        public string Description { get; set; }

        public List<EvaluationFormQuestion> EvaluationFormQuestions { get; set; }
    }
}
