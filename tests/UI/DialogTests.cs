/*
 * Builds small Unity scenes by hand and drives the connection-error dialog and the daily notice
 * popup through the arcade-button and click entry points of Game_Mgr and NoticePopup. Private
 * fields are filled through KeyboardTests.Set while each root object is still inactive, then the
 * root is activated, so the components' Awake and OnEnable, which Unity defers for inactive
 * objects, see complete references. Both tests share global state (Game_Mgr.Instance, the Define
 * game states, PlayerPrefs), and each begins with Engine.Reset.
 */
using System.Net;
using System.Reflection;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.UI
{
    public class DialogTests
    {
        /// <summary>
        /// The text is parented with worldPositionStays false, so it keeps a default local
        /// placement under its parent.
        /// </summary>
        private static Text NewText(string name, Transform parent)
        {
            var text = new GameObject(name, typeof(RectTransform)).AddComponent<Text>();
            text.transform.SetParent(parent, false);
            return text;
        }

        /// <summary>
        /// The child names "Panel" and "Message" are not arbitrary: the notice test looks the
        /// message up by the path "Panel/Message". noticeUrl is the address FetchNotice requests.
        /// </summary>
        private static NoticePopup NewNotice(string url)
        {
            var root = new GameObject("NoticePopup", typeof(RectTransform));
            root.SetActive(false);
            var popup = root.AddComponent<NoticePopup>();
            var panel = new GameObject("Panel", typeof(RectTransform));
            panel.transform.SetParent(root.transform, false);
            KeyboardTests.Set(popup, "noticeUrl", url);
            KeyboardTests.Set(popup, "panel", panel);
            KeyboardTests.Set(popup, "titleText", NewText("Title", panel.transform));
            KeyboardTests.Set(popup, "messageText", NewText("Message", panel.transform));
            root.SetActive(true);
            return popup;
        }

        /// <summary>
        /// Pumps at most 600 frames of 1/60 s until the completion callback fires. The 5 ms sleep
        /// lets real time pass for the HTTP request, up to about 3 s in all. The assertion fails
        /// the test if the callback never runs, whether the fetch succeeded or not.
        /// </summary>
        private static void Fetch(NoticePopup popup)
        {
            bool done = false;
            popup.FetchNotice(() => done = true);
            for (int i = 0; i < 600 && !done; i++)
            {
                Engine.Frame(1f / 60f);
                System.Threading.Thread.Sleep(5);
            }
            Assert.True(done);
        }

        /// <summary>
        /// The size is set before the position, and the position is in world space, which on this
        /// overlay canvas is also the coordinate space the clicks in the dialog test aim at.
        /// </summary>
        private static GameObject Node(string name, Transform parent, float x, float y, float w, float h)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var rt = go.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(w, h);
            rt.position = new Vector3(x, y, 0);
            return go;
        }

        // Game_Mgr over an overlay canvas holding the dialog, its confirm button at (540, 700).
        private static ConnectionErrorDialog NewDialog(out Game_Mgr mgr)
        {
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            mgr = new GameObject("Game_Mgr").AddComponent<Game_Mgr>();
            Game_Mgr.Instance = mgr;
            KeyboardTests.Set(mgr, "UICamera", cam.AddComponent<Camera>());
            var cv = new GameObject("Canvas", typeof(RectTransform));
            mgr.m_canvas = cv.AddComponent<Canvas>();
            mgr.m_canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            cv.AddComponent<GraphicRaycaster>();
            mgr.Page_Load = new GameObject("Page_Load");
            mgr.DialogPage = new GameObject("Dialog").AddComponent<Dialog_Page>();
            mgr.keyboard = new GameObject("Keyboard").AddComponent<WifiInputPage>();
            mgr.keyboard_regist = new GameObject("Keyboard_Regist").AddComponent<WifiInputPage>();
            // Game_Mgr references these four pages, so they must exist, but they start hidden so
            // the dialog is the only visible UI.
            foreach (var go in new[] { mgr.Page_Load, mgr.DialogPage.gameObject, mgr.keyboard.gameObject, mgr.keyboard_regist.gameObject })
                go.SetActive(false);

            // Root and panel both cover the full 1080x1920 area centred at (540, 960). The
            // full-screen panel Image catches clicks that miss the button.
            var root = Node("ConnectionErrorDialog", cv.transform, 540, 960, 1080, 1920);
            root.SetActive(false);
            var dialog = root.AddComponent<ConnectionErrorDialog>();
            var panel = Node("panel", root.transform, 540, 960, 1080, 1920);
            panel.AddComponent<Image>();
            // A 300x120 button centred at (540, 700) spans x 390 to 690 and y 640 to 760.
            var confirm = Node("confirmButton", panel.transform, 540, 700, 300, 120);
            confirm.AddComponent<Image>();
            KeyboardTests.Set(dialog, "panel", panel);
            KeyboardTests.Set(dialog, "confirmButton", confirm.AddComponent<Button>());
            KeyboardTests.Set(dialog, "titleText", NewText("titleText", panel.transform));
            KeyboardTests.Set(dialog, "messageText", NewText("messageText", panel.transform));
            Text label = NewText("buttonText", confirm.transform);
            // The label is not a raycast target, so a click on it reaches the button's own Image
            // underneath.
            label.raycastTarget = false;
            KeyboardTests.Set(dialog, "buttonText", label);
            root.SetActive(true);
            mgr.connectionErrorDialog = dialog;
            return dialog;
        }

        /// <summary>
        /// Uses a single dialog for two failure paths: a first-connection failure and a lost
        /// reconnection. In both, only a confirm by S or by a shot on the button should close it.
        /// </summary>
        [Fact]
        public void ConnectionErrorConfirmBySOrShotRunsTheCallbackAndCloses()
        {
            Engine.Reset();
            ConnectionErrorDialog dialog = NewDialog(out Game_Mgr mgr);
            // Activating the root in NewDialog is expected to register the dialog as the static
            // Instance.
            Assert.Same(dialog, ConnectionErrorDialog.Instance);
            var ogm = new GameObject("OnlineGameManager").AddComponent<OnlineGameManager>();
            mgr.onlineLobbyUI = new GameObject("OnlineLobbyUI").AddComponent<OnlineLobbyUI>();
            // Both handlers are private, so they are fetched by reflection and invoked as if the
            // socket layer had reported the error.
            MethodInfo failed = typeof(OnlineGameManager).GetMethod("HandleConnectionFailed", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo lost = typeof(OnlineGameManager).GetMethod("HandleReconnectFailed", BindingFlags.Instance | BindingFlags.NonPublic);

            // A first connection fails on the target menu: the lobby that covered it goes away.
            Define.eNowGameState = Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
            failed.Invoke(ogm, new object[] { SocketIOManager.ConnectionErrorType.ServerError });
            Assert.True(dialog.IsActive);
            Assert.False(mgr.onlineLobbyUI.gameObject.activeSelf);
            // U is navigation, not confirmation, so the dialog must stay open until S.
            mgr.OnArcadePush("U");
            Assert.True(dialog.IsActive);
            mgr.OnArcadePush("S");
            Assert.False(dialog.IsActive);

            // The connection is lost in the lobby: a shot on confirm returns to the target menu.
            Define.eNowGameState = Define.eNewGameState = Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY;
            lost.Invoke(ogm, new object[] { SocketIOManager.ConnectionErrorType.InternetError });
            Assert.True(dialog.IsActive);
            // At x = 100 the click is left of the button's 390 to 690 span, so it lands only on
            // the panel. The y value is passed with Screen.height subtracted, as OnClickEvent
            // takes it.
            mgr.OnClickEvent(100, 1700 - Screen.height);     // beside the button
            Assert.True(dialog.IsActive);
            // The state is unchanged, which shows that the confirm callback did not run on the
            // miss.
            Assert.Equal(Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY, Define.eNewGameState);
            // (600, 720) lies inside the button rectangle x 390 to 690, y 640 to 760.
            mgr.OnClickEvent(600, 720 - Screen.height);      // on the button's label
            Assert.False(dialog.IsActive);
            Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE1, Define.eNewGameState);
        }

        /// <summary>
        /// Covers three cases: a fetch with no server must still call back and show nothing, a
        /// served notice shows and closes on S, and the same notice is not shown twice in one day.
        /// </summary>
        [Fact]
        public void NoticeShowsOnceADayAndAFailedFetchStillCompletes()
        {
            Engine.Reset();
            // Clears the stored last-shown record so that the once-a-day check starts fresh.
            PlayerPrefs.DeleteKey("NoticeLastShown");

            // Nothing listens on this free port, so the request fails, and Fetch then checks that
            // completion is still reported.
            NoticePopup failed = NewNotice($"http://127.0.0.1:{Online.FreePort()}/notice");
            Fetch(failed);
            failed.ShowIfNeeded();
            Assert.False(failed.IsActive);

            string url = $"http://127.0.0.1:{Online.FreePort()}/";
            // Serves the notice from a local HttpListener on a second free port. The URL ends in a
            // slash, as listener prefixes require.
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(async () =>
            {
                // Every request gets the same JSON body, so the second Fetch receives the same
                // notice id.
                while (listener.IsListening)
                {
                    var ctx = await listener.GetContextAsync();
                    byte[] body = Encoding.UTF8.GetBytes("{\"id\":\"n1\",\"title\":\"Notice\",\"message\":\"Closed Monday\"}");
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });

            NoticePopup popup = NewNotice(url + "notice");
            Fetch(popup);
            popup.ShowIfNeeded();
            Assert.True(popup.IsActive);
            // The fetched message must reach the Text wired in as messageText.
            Assert.Equal("Closed Monday", popup.transform.Find("Panel/Message").GetComponent<Text>().text);
            popup.OnArcadePush("U");
            Assert.True(popup.IsActive);
            popup.OnArcadePush("S");
            Assert.False(popup.IsActive);

            Fetch(popup);
            popup.ShowIfNeeded();                 // already shown today
            Assert.False(popup.IsActive);
            // Stopping the listener ends the serving loop. The using declaration disposes the
            // listener when the test returns.
            listener.Stop();
        }
    }
}
