// Stand-in for com.ootii.Messages (MessageDispatcher, IMessage): a small dispatcher delivering messages to listeners by type.
using System.Collections.Generic;

namespace com.ootii.Messages
{
    public delegate void MessageHandler(IMessage rMessage);

    public interface IMessage
    {
        string Type { get; set; }
        object Sender { get; set; }
        object Data { get; set; }
        bool IsHandled { get; set; }
    }

    public class Message : IMessage
    {
        public string Type { get; set; }
        public object Sender { get; set; }
        public object Data { get; set; }
        public bool IsHandled { get; set; }
    }

    public static class MessageDispatcher
    {
        private static readonly Dictionary<string, List<MessageHandler>> ms_oHandlers = new Dictionary<string, List<MessageHandler>>();

        public static void AddListener(string rMessageType, MessageHandler rHandler)
        {
            List<MessageHandler> oList;
            if (!ms_oHandlers.TryGetValue(rMessageType, out oList))
                ms_oHandlers[rMessageType] = oList = new List<MessageHandler>();
            if (!oList.Contains(rHandler))
                oList.Add(rHandler);
        }

        public static void RemoveListener(string rMessageType, MessageHandler rHandler)
        {
            List<MessageHandler> oList;
            if (ms_oHandlers.TryGetValue(rMessageType, out oList))
                oList.Remove(rHandler);
        }

        public static void SendMessage(string rType)
        {
            SendMessage(null, rType, null);
        }

        public static void SendMessage(object rSender, string rType, object rData)
        {
            SendMessage(new Message { Sender = rSender, Type = rType, Data = rData });
        }

        // Delivered at once to every listener of the type, in the order they were added; a listener
        // may add or remove listeners while it runs.
        public static void SendMessage(IMessage rMessage)
        {
            List<MessageHandler> oList;
            if (!ms_oHandlers.TryGetValue(rMessage.Type, out oList))
                return;
            foreach (MessageHandler oHandler in oList.ToArray())
            {
                oHandler(rMessage);
                rMessage.IsHandled = true;
            }
        }
    }
}
