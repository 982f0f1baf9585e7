using System.Linq;

namespace Conference.Shared.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// Joins the non-blank name parts with spaces, for example "Dr Ann Lee PhD".
        /// </summary>
        public static string GetFullname(string titlePrefix, string firstName, string middleName, string lastName, string titlePostfix)
        {
            return string.Join(" ", new[] { titlePrefix, firstName, middleName, lastName, titlePostfix }
                .Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()));
        }
    }
}
