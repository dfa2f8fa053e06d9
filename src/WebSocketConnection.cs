/*
 * Wraps a ClientWebSocket for Unity. Connect is a coroutine that polls the connect task each frame
 * and then starts a background receive loop, and Send queues text frames that a single loop writes
 * in order. Incoming messages and the close notification go through MainThreadDispatcher, while
 * onOpen and onError run from the coroutine itself. Close cancels the shared token, which ends a
 * pending receive, and clears the send queue.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class WebSocketConnection {
    private ClientWebSocket socket;
    private CancellationTokenSource cts;
    private Action<string> onMessage;
    private Action onClose;

    private Queue<string> sendQueue = new Queue<string>();
    private object sendLock = new object();
    private bool isSending = false;
    
    public IEnumerator Connect(string url, Action onOpen, Action<string> onMessage, Action<string> onError, Action onClose) {
        this.onMessage = onMessage;
        this.onClose = onClose;

        // Resets the send state so messages queued for an earlier socket are not written to the
        // new one.
        lock (sendLock) {
            sendQueue.Clear();
            isSending = false;
        }
        
        socket = new ClientWebSocket();
        cts = new CancellationTokenSource();
        
        Task connectTask = socket.ConnectAsync(new Uri(url), cts.Token);
        
        // Polling IsCompleted once per frame keeps the coroutine on the main thread instead of
        // blocking it.
        while (!connectTask.IsCompleted) {
            yield return null;
        }
        
        if (connectTask.IsFaulted) {
            // The task wraps the real error in an AggregateException, so the inner message is
            // reported.
            string error = connectTask.Exception?.InnerException?.Message ?? "Connection failed";
            onError?.Invoke(error);
            yield break;
        }
        
        if (socket.State == WebSocketState.Open) {
            onOpen?.Invoke();
            StartReceiveLoop();
        } else {
            onError?.Invoke("Failed to open WebSocket");
        }
    }

    
    /// <summary>
    /// Runs on the thread pool after the first await; every callback goes through the dispatcher
    /// because Unity objects may only be touched on the main thread. The loop keeps its own
    /// socket, token and callbacks, so a Connect made while it unwinds is not reported closed.
    /// </summary>
    private async void StartReceiveLoop() {
        byte[] buffer = new byte[4096];
        List<byte> messageBuffer = new List<byte>();
        ClientWebSocket socket = this.socket;
        CancellationToken token = cts.Token;
        Action<string> onMessage = this.onMessage;
        Action onClose = this.onClose;
        
        try {
            while (socket.State == WebSocketState.Open) {
                WebSocketReceiveResult result = await socket.ReceiveAsync(
                    new ArraySegment<byte>(buffer), 
                    token
                );

                if (result.MessageType == WebSocketMessageType.Close) {
                    break;
                }
                
                // Frames are read up to 4096 bytes at a time and decoded only at the end of a
                // message, so a multi-byte character split between reads still decodes. A
                // 10000-byte message takes three reads of 4096, 4096 and 1808 bytes.
                messageBuffer.AddRange(new ArraySegment<byte>(buffer, 0, result.Count));
                
                if (result.EndOfMessage) {
                    string message = Encoding.UTF8.GetString(messageBuffer.ToArray());
                    messageBuffer.Clear();

                    MainThreadDispatcher.Enqueue(() => onMessage?.Invoke(message));
                }
            }
        }
        catch (Exception ex) {
            Debug.LogWarning($"[WebSocket] Receive error: {ex.Message}");
        }
        finally {
            // Runs on every exit, including a close frame or the cancellation from Close, so each
            // loop reports onClose once.
            MainThreadDispatcher.Enqueue(() => onClose?.Invoke());
        }
    }
    
    public void Send(string message) {
        lock (sendLock) {
            sendQueue.Enqueue(message);
            
            // Only the first sender starts the drain loop. ProcessSendQueue runs synchronously up
            // to its first await while this lock is still held, which works because the lock is
            // re-entrant on the same thread.
            if (!isSending) {
                isSending = true;

                ProcessSendQueue();
            }
        }
    }
    
    private async void ProcessSendQueue() {
        while (true) {
            string message;

            lock (sendLock) {
                if (sendQueue.Count == 0) {
                    isSending = false;
                    return;
                }
                message = sendQueue.Dequeue();
            }
            
            // If the socket is gone or no longer open, the rest of the queue is dropped.
            if (socket == null || socket.State != WebSocketState.Open) {
                break;
            }
            
            try {
                byte[] data = Encoding.UTF8.GetBytes(message);

                // Only one SendAsync is outstanding at a time, as ClientWebSocket allows a single
                // send in flight; later messages wait in the queue.
                await socket.SendAsync(
                    new ArraySegment<byte>(data),
                    WebSocketMessageType.Text,
                    true,
                    cts.Token
                );
            }
            catch (Exception ex) {
                Debug.LogError($"[WebSocket] Send error: {ex.Message}");

                lock (sendLock) {
                    isSending = false;
                    sendQueue.Clear();
                    return;
                }
            }
        }

        lock (sendLock) {
            isSending = false;
            sendQueue.Clear();
        }
    }

    
    public void Close() {
        try {
            lock (sendLock) {
                sendQueue.Clear();
                isSending = false;
            }

            // Cancelling ends a pending ReceiveAsync, which sends the receive loop into its
            // finally block.
            cts?.Cancel();
            
            if (socket != null && socket.State == WebSocketState.Open) {
                socket.CloseAsync(
                    WebSocketCloseStatus.NormalClosure,
                    "Closing",
                    CancellationToken.None
                );
            }

            socket?.Dispose();
            cts?.Dispose();
        }
        catch { }
        
        // With these fields null, a later Send drops its messages, and Connect builds a fresh
        // socket.
        socket = null;
        cts = null;
    }
}
