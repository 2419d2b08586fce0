// Stand-in for the InputManager library's VirtualKeyboard (not served), which presses keys in the
// game's window. No key reaches a window here: each press is only reported through KeyPressed.
using System;
using System.Windows.Forms;

namespace InputManager
{
    public static class VirtualKeyboard
    {
        public static event Action<Keys, int> KeyPressed;

        public static void KeyPress(Keys key, int holdMs) => KeyPressed?.Invoke(key, holdMs);
    }
}
