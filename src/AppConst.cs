namespace VelbeMex
{
    class AppConst
    {
        public const int WM_COPYDATA = 0x004A;
    }

    /// <summary>
    /// Message ids this utility sends to its own main window.
    /// </summary>
    class CommandID
    {
        public const int NIT_RESET_SERVICE = 33;
    }
}
