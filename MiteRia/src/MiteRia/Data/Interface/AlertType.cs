/*
 * Defines two alert kinds, where an unset AlertType defaults to DEFAULT (zero).
 */
using MiteRia.Data;

namespace MiteRia.Data.Interface {
    public enum AlertType {
        DEFAULT = 0,
        /// <summary>
        /// Implicitly numbered 1.
        /// </summary>
        NON_EMERGENCY_ALERT
    }
}
