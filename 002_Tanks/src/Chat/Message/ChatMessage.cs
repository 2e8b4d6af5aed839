/*
 * Plain data holders for one chat line: sender id, name, clan, level, VIP value and timestamp,
 * with a field-by-field copy and a debug string. SystemChatMessage adds fields for another user, a
 * message code and an integer.
 */
namespace Chat.Message
{
    public class ChatMessage
	{
		public int userId;
		public string userName;
		public string message;
		public int clanId;
		public string clanName;
		public int level;
        public double stamp;
        public int vip;

        /// <summary>
        /// Assigns each field from msg; SystemChatMessage fields are not copied.
        /// </summary>
        public void Copy(ChatMessage msg)
        {
            this.userId = msg.userId;
            this.userName = msg.userName;
            this.message = msg.message;
            this.clanId = msg.clanId;
            this.clanName = msg.clanName;
            this.level = msg.level;
            this.stamp = msg.stamp;
            this.vip = msg.vip;
        }

        public override string ToString()
        {
            return string.Format("stamp: {0}, userId:{1}, userName:{2}, message:{3}, clanId:{4}, clanName:{5}, level:{6}", stamp, userId, userName, message, clanId, clanName, level);
        }
    }

    public class SystemChatMessage : ChatMessage
    {
        public string messageUserName;
        public int messageUserId;
        public string messageCode;
        public int data;
    }
}
