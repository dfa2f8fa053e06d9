// Stand-in for the cabinet's touch sensor and keypad behind the serial port. It sends text packets:
// "ID <machine id>" a moment after Open, "TOUCH <x> <y>" with y offset down by one screen height,
// and "KEY <key>" (U, D, L, R, S, M, NUM_0..NUM_9, SPACE, BACKSPACE, DELETE).
using System.Collections.Concurrent;
using System.Globalization;

namespace SerialDevice
{
    public static class Device
    {
        public static string MachineId = "MACHINE-0001";
        public static int OpenDelayMs = 500;

        private static readonly ConcurrentQueue<string> packets = new ConcurrentQueue<string>();
        private static readonly object gate = new object();
        private static volatile bool isOpen;
        private static long idDueAt = long.MaxValue;

        public static void Open()
        {
            packets.Clear();
            lock (gate) idDueAt = System.Environment.TickCount64 + OpenDelayMs;
            isOpen = true;
        }

        public static void Close()
        {
            isOpen = false;
            lock (gate) idDueAt = long.MaxValue;
            packets.Clear();
        }

        // Next packet, or null when none is waiting.
        public static string Read()
        {
            if (!isOpen) return null;
            lock (gate)
            {
                if (System.Environment.TickCount64 >= idDueAt)
                {
                    idDueAt = long.MaxValue;
                    return "ID " + MachineId;
                }
            }
            return packets.TryDequeue(out string packet) ? packet : null;
        }

        // Host side: a shot at screen point (x, y), origin bottom left.
        public static void Touch(float x, float y)
        {
            float deviceY = y - UnityEngine.Screen.height;
            Send("TOUCH " + x.ToString(CultureInfo.InvariantCulture) + " " + deviceY.ToString(CultureInfo.InvariantCulture));
        }

        // Host side: a keypad key.
        public static void Key(string key)
        {
            Send("KEY " + key);
        }

        private static void Send(string packet)
        {
            if (isOpen) packets.Enqueue(packet);
        }
    }
}
