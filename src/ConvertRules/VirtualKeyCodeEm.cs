/*
 * Maps keyboard keys to Windows virtual-key codes. Each key carries a readable Description and one
 * or more UipName attributes holding the key names used on the UiPath side, so a UiPath key name
 * can be paired with its numeric code. Values are set explicitly, so member order does not matter;
 * they are not in numeric order and have gaps.
 */
using System.ComponentModel;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Member names follow the Windows VK_ constants without the prefix, so MENU is the Alt key and
    /// PRIOR and NEXT are Page Up and Page Down.
    /// </summary>
    internal enum VirtualKeyCodeEm
    {
        /// <summary>
        /// Two UipName attributes map the main Enter and keypad Enter names to the same code 13,
        /// since both keys share one virtual-key code.
        /// </summary>
        [Description("ENTER key")]
        [UipName("enter")]
        [UipName("numEnter")]
        ENTER = 13,

        /// <summary>
        /// Listed after ENTER although its value is lower; the explicit value, not the position,
        /// gives the code.
        /// </summary>
        [Description("Control-break processing")]
        [UipName("break")]
        CANCEL = 3,

        [Description("BACKSPACE key")]
        [UipName("back")]
        BACK = 8,

        [Description("TAB key")]
        [UipName("tab")]
        TAB = 9,

        /// <summary>
        /// The generic SHIFT, CONTROL and MENU codes differ from the sided variants at 160 to 165,
        /// which carry their own names such as "lshift".
        /// </summary>
        [Description("SHIFT key")]
        [UipName("shift")]
        SHIFT = 16,

        [Description("CTRL key")]
        [UipName("ctrl")]
        CONTROL = 17,

        [Description("ALT key")]
        [UipName("alt")]
        MENU = 18,

        [Description("PAUSE key")]
        [UipName("pause")]
        PAUSE = 19,

        [Description("CAPS LOCK key")]
        [UipName("caps")]
        CAPITAL = 20,

        [Description("ESC key")]
        [UipName("esc")]
        ESCAPE = 27,

        [Description("PAGE UP key")]
        [UipName("pgup")]
        PRIOR = 33,

        [Description("PAGE DOWN key")]
        [UipName("pgdn")]
        NEXT = 34,

        [Description("END key")]
        [UipName("end")]
        END = 35,

        [Description("HOME key")]
        [UipName("home")]
        HOME = 36,

        [Description("LEFT ARROW key")]
        [UipName("left")]
        LEFT = 37,

        [Description("UP ARROW key")]
        [UipName("up")]
        UP = 38,

        [Description("RIGHT ARROW key")]
        [UipName("right")]
        RIGHT = 39,

        [Description("DOWN ARROW key")]
        [UipName("down")]
        DOWN = 40,

        [Description("INS key")]
        [UipName("ins")]
        INSERT = 45,

        [Description("DEL key")]
        [UipName("del")]
        DELETE = 46,
        /// <summary>
        /// Only the left Windows key is listed, under the name "win".
        /// </summary>
        [Description("Left Windows key (Microsoft Natural keyboard)")]
        [UipName("win")]
        LWIN = 91,

        [Description("Computer Sleep key")]
        [UipName("sleep")]
        SLEEP = 95,

        /// <summary>
        /// Keypad digits run without gaps from 96 to 105, so digit d maps to 96 + d, e.g. num7 is
        /// 103.
        /// </summary>
        [Description("Numeric keypad 0 key")]
        [UipName("num0")]
        NUMPAD0 = 96,

        [Description("Numeric keypad 1 key")]
        [UipName("num1")]
        NUMPAD1 = 97,

        [Description("Numeric keypad 2 key")]
        [UipName("num2")]
        NUMPAD2 = 98,

        [Description("Numeric keypad 3 key")]
        [UipName("num3")]
        NUMPAD3 = 99,

        [Description("Numeric keypad 4 key")]
        [UipName("num4")]
        NUMPAD4 = 100,

        [Description("Numeric keypad 5 key")]
        [UipName("num5")]
        NUMPAD5 = 101,

        [Description("Numeric keypad 6 key")]
        [UipName("num6")]
        NUMPAD6 = 102,

        [Description("Numeric keypad 7 key")]
        [UipName("num7")]
        NUMPAD7 = 103,

        [Description("Numeric keypad 8 key")]
        [UipName("num8")]
        NUMPAD8 = 104,

        [Description("Numeric keypad 9 key")]
        [UipName("num9")]
        NUMPAD9 = 105,

        /// <summary>
        /// Keypad operator codes run from 106 to 111 but skip 108, which has no member here, so
        /// they cannot be derived by adding an offset to MULTIPLY.
        /// </summary>
        [Description("Multiply key")]
        [UipName("mul")]
        MULTIPLY = 106,

        [Description("Add key")]
        [UipName("add")]
        ADD = 107,

        [Description("Subtract key")]
        [UipName("sub")]
        SUBTRACT = 109,

        [Description("Decimal key")]
        [UipName("decimal")]
        DECIMAL = 110,

        [Description("Divide key")]
        [UipName("div")]
        DIVIDE = 111,

        /// <summary>
        /// Function keys run from 112 for F1 to 123 for F12, so Fn is 111 + n, e.g. F5 is 116.
        /// </summary>
        [Description("F1 key")]
        [UipName("f1")]
        F1 = 112,

        [Description("F2 key")]
        [UipName("f2")]
        F2 = 113,

        [Description("F3 key")]
        [UipName("f3")]
        F3 = 114,

        [Description("F4 key")]
        [UipName("f4")]
        F4 = 115,

        [Description("F5 key")]
        [UipName("f5")]
        F5 = 116,

        [Description("F6 key")]
        [UipName("f6")]
        F6 = 117,

        [Description("F7 key")]
        [UipName("f7")]
        F7 = 118,

        [Description("F8 key")]
        [UipName("f8")]
        F8 = 119,

        [Description("F9 key")]
        [UipName("f9")]
        F9 = 120,

        [Description("F10 key")]
        [UipName("f10")]
        F10 = 121,

        [Description("F11 key")]
        [UipName("f11")]
        F11 = 122,

        [Description("F12 key")]
        [UipName("f12")]
        F12 = 123,

        /// <summary>
        /// The name "num" here means Num Lock, while the keypad digits use "num0" to "num9".
        /// </summary>
        [Description("NUM LOCK key")]
        [UipName("num")]
        NUMLOCK = 144,

        [Description("SCROLL LOCK key")]
        [UipName("scroll")]
        SCROLL = 145,

        /// <summary>
        /// Sided modifiers come in pairs with an even left code and the next odd right code, e.g.
        /// LSHIFT 160 and RSHIFT 161.
        /// </summary>
        [Description("Left SHIFT key - Used only as parameters to GetAsyncKeyState() and GetKeyState()")]
        [UipName("lshift")]
        LSHIFT = 160,

        [Description("Right SHIFT key - Used only as parameters to GetAsyncKeyState() and GetKeyState()")]
        [UipName("rshift")]
        RSHIFT = 161,

        [Description("Left CONTROL key - Used only as parameters to GetAsyncKeyState() and GetKeyState()")]
        [UipName("lctrl")]
        LCONTROL = 162,

        [Description("Right CONTROL key - Used only as parameters to GetAsyncKeyState() and GetKeyState()")]
        [UipName("rtrl")]
        RCONTROL = 163,

        [Description("Left MENU key - Used only as parameters to GetAsyncKeyState() and GetKeyState()")]
        [UipName("lalt")]
        LMENU = 164,

        [Description("Right MENU key - Used only as parameters to GetAsyncKeyState() and GetKeyState()")]
        [UipName("ralt")]
        RMENU = 165,
    }
}
