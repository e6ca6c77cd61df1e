using System;

namespace XMPP
{
    /// <summary>
    /// A list of handlers (added with += and removed with -=) that DispatchActions calls with one payload.
    /// </summary>
    public class ReceiptAction
    {
        Action<object> actions;

        public void DispatchActions(object payload)
        {
            // With no handlers attached, dispatching does nothing.
            actions?.Invoke(payload);
        }

        /// <summary>
        /// Both operators change and return the same instance, so "r += a" keeps the existing
        /// reference. The receipt must not be null.
        /// </summary>
        public static ReceiptAction operator +(ReceiptAction receipt, Action<object> action)
        {
            receipt.actions += action;
            return receipt;
        }

        public static ReceiptAction operator -(ReceiptAction receipt, Action<object> action)
        {
            receipt.actions -= action;
            return receipt;
        }
    }
}
