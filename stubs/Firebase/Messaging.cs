// Stand-in for the Firebase Cloud Messaging SDK: hands out the device token and delivers push messages on request.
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

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        // A push message arrives.
        public static void Deliver(string messageId)
        {
            if (MessageReceived != null)
                MessageReceived(null, new MessageReceivedEventArgs(new FirebaseMessage { MessageId = messageId }));
        }
    }
}
