/*
 * Connects synchronously in the constructor. A background thread then reads frames from the stream
 * and queues each as an id and a payload, and the consumer dequeues them on its own thread. The
 * reader ends when the stream fails, reaches its end or is closed, and then clears bConnected;
 * Close clears it too and closes the client. Send writes a frame on the caller's thread.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Soldevio.Core
{
    /// <summary>
    /// A TCP connection carrying messages framed as the subscribe id, the payload's length and the
    /// payload. Its own thread only queues what arrives.
    /// </summary>
    public class TcpSocketClient
    {
        readonly TcpClient m_client;
        readonly BinaryWriter m_writer;
        public readonly ConcurrentQueue<KeyValuePair<ushort, byte[]>> queueReceive = new ConcurrentQueue<KeyValuePair<ushort, byte[]>>();
        public volatile bool bConnected;

        public TcpSocketClient(string url, int port)
        {
            m_client = new TcpClient(url, port);
            m_writer = new BinaryWriter(m_client.GetStream());
            bConnected = true;
            new Thread(OnReceive) { IsBackground = true }.Start();
        }

        void OnReceive()
        {
            try
            {
                BinaryReader reader = new BinaryReader(m_client.GetStream());
                while (true)
                {
                    ushort id = reader.ReadUInt16();
                    // For example, bytes 05 00 03 00 00 00 61 62 63 give id 5 and a 3-byte
                    // payload; both numbers are little-endian.
                    queueReceive.Enqueue(new KeyValuePair<ushort, byte[]>(id, reader.ReadBytes(reader.ReadInt32())));
                }
            }
            catch (IOException)
            {
            }
            catch (System.ObjectDisposedException)
            {
            }
            bConnected = false;
        }

        public void Send(ushort subScribeId, byte[] bytes)
        {
            m_writer.Write(subScribeId);
            m_writer.Write(bytes.Length);
            m_writer.Write(bytes);
            m_writer.Flush();
        }

        public void Close()
        {
            bConnected = false;
            m_client.Close();
        }
    }
}
