/*
 * Polls the serial device each frame and turns its space-separated text packets into state and
 * callbacks. An ID packet stores the machine id and marks the port as up. TOUCH passes x and y to
 * the touch callback, and KEY passes the key name to the keypad callback. Each callback slot holds
 * one handler, which the next setter call replaces. Packets of any other kind are ignored.
 */
using System;
using System.Globalization;
using SerialDevice;
using UnityEngine;

/// <summary>
/// Serial link to the touch sensor and keypad. Packets are read in Update, so the callbacks run on
/// the main thread.
/// </summary>
public class MHSerialInterface : Singleton<MHSerialInterface>
{
    public static bool bIsSeriaPort = false;
    public static string strMachineID = "";
    public static string userID = "";

    private Action<float, float, bool> m_callbackTouchEnded;
    private Action<string> m_callbackKeypadBegan;

    public void StartA()
    {
        Device.Open();
    }

    public void Release()
    {
        Device.Close();
        bIsSeriaPort = false;
    }

    public void SetCallbackTouchEnded(Action<float, float, bool> callback)
    {
        m_callbackTouchEnded = callback;
    }

    public void SetCallbackKeypadBegan(Action<string> callback)
    {
        m_callbackKeypadBegan = callback;
    }

    private void Update()
    {
        string packet;
        // Every waiting packet is drained within one Update, so several touches or keys can fire
        // in the same frame.
        while ((packet = Device.Read()) != null)
        {
            string[] parts = packet.Split(' ');
            switch (parts[0])
            {
                case "ID":
                    strMachineID = parts[1];
                    bIsSeriaPort = true;
                    break;
                case "TOUCH":
                    m_callbackTouchEnded?.Invoke(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture), false);
                    break;
                case "KEY":
                    m_callbackKeypadBegan?.Invoke(parts[1]);
                    break;
            }
        }
    }

    private void OnDestroy()
    {
        // Because Release runs on destroy, the device is closed and the static flag is reset when
        // this object goes away.
        Release();
    }
}
