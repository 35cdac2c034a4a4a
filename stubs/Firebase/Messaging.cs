// Stand-in for the Firebase Cloud Messaging SDK: hands out the device token, delivers the push message that opened the app (setting GAME_PUSH_MESSAGE) and others on request.
using System;
using Firebase.InstanceId;

namespace Firebase.Messaging
{
    public class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; private set; }
    }

    public class FirebaseMessage
    {
        public string MessageId { get; internal set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message)
        {
            Message = message;
        }

        public FirebaseMessage Message { get; private set; }
    }

    public static class FirebaseMessaging
    {
        static EventHandler<TokenReceivedEventArgs> tokenReceived;

        // A new handler gets the device token at once.
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                tokenReceived += value;
                value(null, new TokenReceivedEventArgs(FirebaseInstanceId.DefaultInstance.GetTokenAsync().Result));
            }
            remove
            {
                tokenReceived -= value;
            }
        }

        static EventHandler<MessageReceivedEventArgs> messageReceived;
        // The id of the push message that opened the app (setting GAME_PUSH_MESSAGE), if any.
        static string openedBy = Environment.GetEnvironmentVariable("GAME_PUSH_MESSAGE");

        // As on a device, the message that opened the app reaches the first handler once it is added.
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived
        {
            add
            {
                messageReceived += value;
                if (openedBy != null) Deliver(openedBy);
                openedBy = null;
            }
            remove
            {
                messageReceived -= value;
            }
        }

        // A push message arrives.
        public static void Deliver(string messageId)
        {
            if (messageReceived != null)
                messageReceived(null, new MessageReceivedEventArgs(new FirebaseMessage { MessageId = messageId }));
        }
    }
}
