/*
 * Holds one conversation's title, flags and messages for display.
 */
using System.Collections.Generic;

namespace Conference.Shared.ViewModel
{
    public class ConversationViewModel
    {
        public ConversationViewModel()
        {
            // Starts empty so messages can be appended directly.
            Messages = new List<MessageViewModel>();
        }

        public int OriginalMessageID { get; set; }

        public string Title { get; set; }

        public bool IsMultiChat { get; set; }

        public bool IsAlert { get; set; }

        public List<MessageViewModel> Messages { get; set; }
    }
}
