namespace ARPGGame
{
    /// <summary>
    /// Keyboard keys by name, each valued as its SDL scancode, so a scancode casts straight to a
    /// key. The names are what config.xml and console.xml store.
    /// </summary>
    public enum Keys
    {
        None = 0,
        A = 4, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        D1 = 30, D2, D3, D4, D5, D6, D7, D8, D9, D0,
        Enter = 40, Escape, Back, Tab, Space,
        OemMinus = 45, OemPlus, OemOpenBrackets, OemCloseBrackets, OemPipe,
        OemSemicolon = 51, OemQuotes, OemTilde, OemComma, OemPeriod, OemQuestion, CapsLock,
        F1 = 58, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Insert = 73, Home, PageUp, Delete, End, PageDown, Right, Left, Down, Up,
        Divide = 84, Multiply, Subtract, Add, NumPadEnter,
        NumPad1 = 89, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9, NumPad0, Decimal,
        LeftControl = 224, LeftShift, LeftAlt, LeftWindows, RightControl, RightShift, RightAlt, RightWindows
    }
}
