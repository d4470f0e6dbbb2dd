namespace RalvaVio.Automation.Library.HxDriverLib.Messaging
{
    /// <summary>
    /// A driver message that IMessageQueueHandler can push.
    /// </summary>
    public interface IMessage
    {
    }
}
