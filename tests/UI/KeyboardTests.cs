/*
 * Builds on-screen keyboards out of named key objects laid out on a grid and checks that Game_Mgr
 * routes arcade pushes and shots to whichever keyboard is active. Typed text must reach that
 * keyboard's input field and display, and no other. Enter must close the keyboard and hand the
 * text to the records page or the online lobby. The reflection helper Set is shared with the
 * dialog tests.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.UI
{
    public class KeyboardTests
    {
        /// <summary>
        /// Looks up an instance field by name, public or not, on the runtime type. A private field
        /// declared on a base class is not found this way, and an unknown name leaves f null so
        /// SetValue throws. A string given for an enum field is parsed by member name, so
        /// "RoomName" becomes that enum value.
        /// </summary>
        internal static void Set(object target, string field, object value)
        {
            FieldInfo f = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            f.SetValue(target, value is string s && f.FieldType.IsEnum ? Enum.Parse(f.FieldType, s) : value);
        }

        /// <summary>
        /// Makes a bare Text with no parent and no RectTransform, used only as a display target.
        /// </summary>
        private static Text NewText(string name) => new GameObject(name).AddComponent<Text>();

        // Rows "A B C" and "SPACE ENTER", keys 100 apart; types into a field shown in display.
        private static WifiInputPage NewKeyboard(string name, Text display)
        {
            var root = new GameObject(name, typeof(RectTransform));
            // The root stays inactive, and nothing in this method activates it, so every keyboard
            // starts closed until a test activates it.
            root.SetActive(false);
            var field = new GameObject(name + "Field").AddComponent<CustomInputField>();
            Set(field, "textComponent", display);
            var keyboard = root.AddComponent<WifiInputPage>();
            keyboard.customInputField = field;
            var select = new GameObject("Img_ButtonSelect", typeof(RectTransform));
            select.transform.SetParent(root.transform, false);
            Set(keyboard, "Img_ButtonSelect", select);
            string[][] rows = { new[] { "Key_A", "Key_B", "Key_C" }, new[] { "Key_SPACE", "Key_ENTER" } };
            for (int r = 0; r < rows.Length; r++)
            {
                var row = new GameObject("Row" + r, typeof(RectTransform));
                row.transform.SetParent(root.transform, false);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    var key = new GameObject(rows[r][c], typeof(RectTransform));
                    key.transform.SetParent(row.transform, false);
                    // Keys sit 100 apart: A (0, 0), B (100, 0), C (200, 0), SPACE (0, -100), ENTER
                    // (100, -100). Down from C (x 200) therefore goes to ENTER at x 100, the
                    // nearest in the lower row.
                    key.transform.localPosition = new Vector3(c * 100, -r * 100, 0);
                    key.AddComponent<KeyButton>();
                }
            }
            return keyboard;
        }

        /// <summary>
        /// Each keyboard gets its own display: records, regist, and an unused one for online. This
        /// lets a test prove that typing reached only the open keyboard.
        /// </summary>
        private static Game_Mgr NewGameMgr(out Text recordsDisplay, out Text registDisplay)
        {
            var mgr = new GameObject("Game_Mgr").AddComponent<Game_Mgr>();
            Game_Mgr.Instance = mgr;
            mgr.Page_Load = new GameObject("Page_Load");
            mgr.Page_Load.SetActive(false);
            recordsDisplay = NewText("RecordsName");
            registDisplay = NewText("RegistName");
            mgr.keyboard = NewKeyboard("Keyboard", recordsDisplay);
            mgr.keyboard_regist = NewKeyboard("Keyboard_Regist", registDisplay);
            mgr.keyboard_online = NewKeyboard("Keyboard_Online", NewText("Unused"));
            return mgr;
        }

        private static void Push(Game_Mgr mgr, params string[] keys)
        {
            // Keys are pushed one at a time in order, and each push sees the selection left by the
            // one before.
            foreach (string k in keys) mgr.OnArcadePush(k);
        }

        [Fact]
        public void KeypadAndShotsEditTheFieldOfTheOpenKeyboard()
        {
            Engine.Reset();
            var mgr = NewGameMgr(out Text recordsDisplay, out Text registDisplay);
            // Only the regist keyboard is opened, so it alone should receive the input.
            mgr.keyboard_regist.gameObject.SetActive(true);
            CustomInputField field = mgr.keyboard_regist.customInputField;

            Push(mgr, "NUM_7", "S");                 // digit, then S presses the first key
            Assert.Equal("7A", field.text);
            Push(mgr, "R", "S", "L", "L", "S");      // left from A wraps to C
            Assert.Equal("7ABC", field.text);
            Push(mgr, "D", "L", "S");                // down from C lands on ENTER (nearest x), left is SPACE
            Assert.Equal("7ABC ", field.text);
            Push(mgr, "SPACE", "BACKSPACE", "BACKSPACE");
            Assert.Equal("7ABC", field.text);

            // A shot on a key: Game_Mgr calls OnPointerDown(null) on the KeyButton under it.
            mgr.keyboard_regist.transform.Find("Row0/Key_B").GetComponent<KeyButton>().OnPointerDown(null);
            Assert.Equal("7ABCB", field.text);
            Assert.Equal("7ABCB", registDisplay.text);
            // The records display must stay empty. The ?? treats a text that was never set as
            // empty.
            Assert.Equal("", recordsDisplay.text ?? "");

            // DELETE clears the whole field and its display, not one character.
            Push(mgr, "DELETE");
            Assert.Equal("", field.text);
            Assert.Equal("", registDisplay.text);
        }

        [Fact]
        public void EnterHandsTheTextToTheRecordsSearchAndToTheLobby()
        {
            Engine.Reset();
            var mgr = NewGameMgr(out Text recordsDisplay, out _);
            // The records page's input field points at the same Text the records keyboard types
            // into, so both asserts read what Enter handed over.
            mgr.page4 = new GameObject("Page4").AddComponent<Page4_record>();
            mgr.page4.NameInputField = new GameObject("Name_InputField").AddComponent<_InputField>();
            mgr.page4.NameInputField.inputField = recordsDisplay;
            // The game state is set to the records page, the context in which Enter is expected to
            // pass the text to the records search.
            Define.eNowGameState = Define.GAMESTATE.GAMESTATE_PAGE4_RECORD;

            mgr.keyboard.gameObject.SetActive(true);
            // From A, down goes to SPACE (0, -100) and right to ENTER (100, -100), so S presses
            // ENTER after "42" has been typed.
            Push(mgr, "NUM_4", "NUM_2", "D", "R", "S");   // ENTER
            Assert.False(mgr.keyboard.gameObject.activeSelf);
            Assert.Equal("42", recordsDisplay.text);
            Assert.Equal("42", mgr.page4.NameInputField.InputText());

            // The lobby points keyboard_online at its own field and gets the text when Enter closes it.
            var lobby = new GameObject("OnlineLobbyUI").AddComponent<OnlineLobbyUI>();
            mgr.onlineLobbyUI = lobby;
            var roomName = new GameObject("RoomNameInput").AddComponent<OnlineInputField>();
            roomName.customInputField = roomName.gameObject.AddComponent<CustomInputField>();
            Text roomText = NewText("RoomNameText");
            Set(roomName.customInputField, "textComponent", roomText);
            Set(lobby, "roomNameInputField", roomName);
            // Set parses the string "RoomName" into the lobby's enum field.
            Set(lobby, "currentKeyboardTarget", "RoomName");
            mgr.keyboard_online.customInputField = roomName.customInputField;
            // While the field is focused its display shows a trailing bar, which is why the next
            // check expects "A 1|".
            roomName.customInputField.isFocused = true;
            mgr.keyboard_online.gameObject.SetActive(true);

            // S presses the key selected when the keyboard opens, A, and then SPACE and NUM_1 type
            // directly.
            Push(mgr, "S", "SPACE", "NUM_1");
            Assert.Equal("A 1|", roomText.text);
            // Down from A reaches SPACE, right reaches ENTER, and S presses it.
            Push(mgr, "D", "R", "S");
            Assert.False(mgr.keyboard_online.gameObject.activeSelf);
            Assert.Equal("A 1", roomText.text);   // the lobby took the focus off and refreshed the box
            Assert.Equal("A 1", roomName.GetTrimmedText());
        }
    }
}
