using System.Collections.Generic;
using Sfs2X.Entities;

/// <summary>
/// Keeps each buddy's chat history and unread message count for the session.
/// </summary>
public static class BuddyChatHistoryManager
{
    private static readonly Dictionary<string, List<BuddyChatMessage>> histories = new Dictionary<string, List<BuddyChatMessage>>();
    private static readonly Dictionary<string, int> unreadCounts = new Dictionary<string, int>();

    /// <summary>
    /// Makes a message from a buddy event's params (buddy, message, isItMe) and keeps it in that buddy's history.
    /// </summary>
    public static BuddyChatMessage AddMessage(IDictionary<string, object> evtParams)
    {
        Buddy buddy = (Buddy)evtParams["buddy"];
        BuddyChatMessage message = new BuddyChatMessage(buddy.Name, (string)evtParams["message"], (bool)evtParams["isItMe"]);

        if (!histories.TryGetValue(buddy.Name, out List<BuddyChatMessage> history))
        {
            history = new List<BuddyChatMessage>();
            histories[buddy.Name] = history;
        }
        history.Add(message);
        return message;
    }

    public static void IncreaseUnreadMessagesCount(string buddyName)
    {
        unreadCounts.TryGetValue(buddyName, out int count);
        unreadCounts[buddyName] = count + 1;
    }
}
