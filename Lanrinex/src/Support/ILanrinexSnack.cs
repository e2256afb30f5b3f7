/*
 * Shows a message with optional action text and an optional callback, and duration defaults to
 * 6000.
 */
using System;

namespace Lanrinex.Support
{
    public interface ILanrinexSnack
    {
        void Snack(string message, int duration = 6000, string actionText = null, Action<object> action = null);
    }
}
