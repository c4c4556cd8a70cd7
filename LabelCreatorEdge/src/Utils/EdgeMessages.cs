using System;
using System.Threading.Tasks;

namespace LabelCreatorEdge.Utils
{
    /// <summary>
    /// Sends messages to the front end through the callback it passed to Load.
    /// </summary>
    public static class EdgeMessages
    {
        private static Func<object, Task<object>> messageCallBack;

        public static void SetMessageCallBack(Func<object, Task<object>> callBack)
        {
            messageCallBack = callBack;
        }

        /// <summary>
        /// Does nothing until a callback is set.
        /// </summary>
        public static void SendMessageToElectron(object message)
        {
            messageCallBack?.Invoke(message);
        }
    }
}
