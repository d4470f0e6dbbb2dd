/*
 * Declares pushing a message to a numbered endpoint, plus a parameterless PullMessage.
 */
namespace RalvaVio.Automation.Library.HxDriverLib.Messaging
{
    public interface IMessageQueueHandler
    {
        void PushMessage(IMessage message, int Endpoint);
        void PullMessage();
    }
}
