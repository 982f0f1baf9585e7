/*
 * The members of these enums have no explicit values, so each number is the member's position from
 * 0; for example, RecordStatus.Deleted is 1. Inserting or reordering members changes the numbers
 * that any value stored as an integer relies on.
 */
namespace Conference.Shared.Model
{
    public enum NoteType { Custom, Delegate, Sponsor, Presentation }

    public enum RecordStatus { Active, Deleted }

    public enum RecordType { None, Delegate, Sponsor, Presentation }

    public enum RecipientStatus { None, Delivered, Seen }

    public enum MessageType { Message, Schedule }

    public enum ModuleType { Event, User, Delegate, Speaker, Sponsor, Stream, Session, Presentation, Schedule, Note, Message, Meeting, Meetme, SocialNetworks }

    public enum DelegateIndustryType { Iam, IamInterestedIn }

    public enum EvaluationFormQuestionType { SingleTextbox, MultipleTextbox, MultipleChoice, YesNo, Stars, TopPresentation, TopSpeaker }

    public enum PollType { SingleAnswer, Text }

    public enum LogEnum { Info, Warning, Error }

    public enum DeviceTypeEnum { Android, iOS }

    public enum SyncResult { FullSuccess, PartialSuccess, Failed }
}
