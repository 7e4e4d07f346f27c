using System.Collections.Generic;

namespace Soldevio.Core
{
    public delegate void OnLuaSocketMessage(ushort subScribeId, byte[] bytes);

    public class GameNetWork : Singleton<GameNetWork>
    {
        public static byte[] emptyBytes = new byte[0];

        public OnLuaSocketMessage onSocketMessage;

        public TcpSocketClient gameSocket { get; private set; }

        public bool bConnected
        {
            get { return null != gameSocket && gameSocket.bConnected; }
        }

        /// <summary>
        /// Closes an earlier connection, dropping what it queued, and connects to url and port.
        /// </summary>
        public void ConnectGame(string url, int port)
        {
            Clear();
            gameSocket = new TcpSocketClient(url, port);
        }

        /// <summary>
        /// Closes the socket; what it queued is still handed on by Update.
        /// </summary>
        public void Disconnect()
        {
            gameSocket?.Close();
        }

        public void Clear()
        {
            Disconnect();
            gameSocket = null;
        }

        /// <summary>
        /// Hands each queued message, in order, to onSocketMessage on the caller's thread.
        /// </summary>
        public void Update(float dt, float unscaleDeltaTime)
        {
            KeyValuePair<ushort, byte[]> message;
            while (null != gameSocket && gameSocket.queueReceive.TryDequeue(out message))
            {
                onSocketMessage?.Invoke(message.Key, message.Value);
            }
        }

        public void SendMessage(ushort subScribeId, byte[] bytes = null)
        {
            gameSocket.Send(subScribeId, bytes ?? emptyBytes);
        }
    }
}
