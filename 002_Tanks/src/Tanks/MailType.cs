/*
 * Kinds of mailbox messages; MailboxItem reads them as server numbers.
 */
namespace Tanks
{
    public enum MailType
    {
        News = 0,
        UserMessage = 1,
        ClanMessage = 2,
        ClanInvite = 3,
        Multi = 4
    }
}
