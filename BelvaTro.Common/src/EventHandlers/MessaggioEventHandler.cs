/*
 * Delegates for message, interactive message and state events, plus the button sets and reply
 * values of an interactive message.
 */
namespace BelvaTro.Common.EventHandlers
{
    public delegate void MessaggioEventHandler(object sender, MessaggioEventArgs e);
    public delegate void MessaggioInterattivoEventHandler(object sender, MessaggioInterattivoEventArgs e);
    public delegate void StateEventHandler(object sender, StateEventArgs e);
    public enum MessaggioAction { YesNo, OkCancel, Ok };
    public enum MessaggioResponse { Yes = 6, No = 7, Ok = 1, Cancel = 2 }
}
