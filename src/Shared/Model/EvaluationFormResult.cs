/*
 * Pairs an evaluation question ID with one answer stored as a string. It does not derive from
 * BaseEntity. Overloads turn bool and int answers into text.
 */
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;

namespace Conference.Shared.Model
{
    public class EvaluationFormResult
    {
        public int EvaluationFormQuestionID { get; set; }
        public string Answer { get; set; }

        public EvaluationFormResult()
        {

        }

        public EvaluationFormResult(int id, string answer)
        {
            EvaluationFormQuestionID = id;
            Answer = answer;
        }

        /// <summary>
        /// A bool answer is stored through ToString, so true becomes "True".
        /// </summary>
        public EvaluationFormResult(int id, bool answer)
        {
            EvaluationFormQuestionID = id;
            Answer = answer.ToString();
        }

        /// <summary>
        /// An int answer such as 4 is stored as "4".
        /// </summary>
        public EvaluationFormResult(int id, int answer)
        {
            EvaluationFormQuestionID = id;
            Answer = answer.ToString();
        }
    }
}
