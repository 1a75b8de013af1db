using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ChromaAlerts.Services
{
    /// <summary>
    /// System-wide low-level keyboard hook: raises KeyboardPressed for every key message, in any
    /// window, and does not pass on a key whose handler set Handled. The hook runs on the thread
    /// that created it, which needs a message loop, such as the UI thread.
    /// </summary>
    public class GlobalKeyboardHook
    {
        /// <summary>
        /// The window messages of a key event.
        /// </summary>
        public enum KeyboardState
        {
            KeyDown = 0x0100,
            KeyUp = 0x0101,
            SysKeyDown = 0x0104,
            SysKeyUp = 0x0105
        }

        public event EventHandler<GlobalKeyboardHookEventArgs> KeyboardPressed;

        private const int WH_KEYBOARD_LL = 13;

        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        // Kept in a field for as long as the hook lives, so the garbage collector does not collect
        // the delegate that native code calls.
        private readonly HookProc hookProc;
        private readonly IntPtr hookHandle;

        public GlobalKeyboardHook()
        {
            hookProc = LowLevelKeyboardProc;
            hookHandle = SetWindowsHookEx(WH_KEYBOARD_LL, hookProc, GetModuleHandle(null), 0);
        }

        ~GlobalKeyboardHook()
        {
            UnhookWindowsHookEx(hookHandle);
        }

        private IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            var message = wParam.ToInt32();
            if (nCode >= 0 && Enum.IsDefined(typeof(KeyboardState), message))
            {
                var data = (LowLevelKeyboardInputEvent)Marshal.PtrToStructure(lParam, typeof(LowLevelKeyboardInputEvent));
                var args = new GlobalKeyboardHookEventArgs(data, (KeyboardState)message);
                KeyboardPressed?.Invoke(this, args);
                // A non-zero result keeps the key from the other hooks and the focused window.
                if (args.Handled)
                    return (IntPtr)1;
            }
            return CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);
    }

    /// <summary>
    /// The start of the native KBDLLHOOKSTRUCT: the virtual-key code of the key.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LowLevelKeyboardInputEvent
    {
        public int VirtualCode;
    }

    public class GlobalKeyboardHookEventArgs : HandledEventArgs
    {
        public GlobalKeyboardHook.KeyboardState KeyboardState { get; }
        public LowLevelKeyboardInputEvent KeyboardData { get; }

        public GlobalKeyboardHookEventArgs(LowLevelKeyboardInputEvent keyboardData, GlobalKeyboardHook.KeyboardState keyboardState)
        {
            KeyboardData = keyboardData;
            KeyboardState = keyboardState;
        }
    }
}
