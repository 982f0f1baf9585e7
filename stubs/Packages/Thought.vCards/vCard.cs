// Stand-in for the Thought.vCards package (not served here): the members of a scanned vCard that
// the app reads.
using System.Collections.Generic;

namespace Thought.vCards
{
    public class vCard
    {
        public string UniqueId { get; set; }

        public List<vCardEmailAddress> EmailAddresses { get; } = new List<vCardEmailAddress>();

        public List<vCardPhone> Phones { get; } = new List<vCardPhone>();
    }

    public class vCardEmailAddress
    {
        public string Address { get; set; }
    }

    public class vCardPhone
    {
        public string FullNumber { get; set; }
    }
}
