/*
 * Client record for one mail entry, holding its ids, type, timestamps, text, clan, sender, read
 * state and attached rewards. onChange is a listener slot, and OnChange invokes it only when it is
 * set.
 */
using System;

namespace Tanks
{
	public class MailboxItem
	{
		public int id;
		public int userId;
		public MailType type;
        public double timeCreated;
        public double timeDeleted;
        public string message;
        public string subject;
        public Clan clan;
        public ClanMember sender;
        public bool isRead;
        public System.Action onChange;
		public Bonus[] rewards;

		public MailboxItem(){}

		public MailboxItem(int id, int userId, int type, double timeCreated, double timeDeleted, string message,
			Bonus[] rewards, string subject, Clan clan, ClanMember sender, bool isRead)
		{
			this.id = id;
			this.userId = userId;
			// The int is cast to MailType directly, and a value with no named member is kept as
			// is.
			this.type = (MailType)type;
			this.timeCreated = timeCreated;
			this.timeDeleted = timeDeleted;
			this.message = message;
			this.subject = subject;
			this.clan = clan;
			this.sender = sender;
			this.isRead = isRead;
			this.rewards = rewards;
		}

		public void OnChange()
		{
			if (onChange != null) onChange();
		}
	}
}
