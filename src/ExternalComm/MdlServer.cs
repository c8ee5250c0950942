/*
 * Runs a TCP listener that accepts connections on a background task and serves each connection on
 * its own task. Every request that arrives is passed to MdlCommandSwitcher.Call until the peer
 * disconnects. Start and Stop are serialized by objLock, while the client list has its own lock
 * because the accept and receive tasks change it without objLock. Stop closes the listener, which
 * ends the accept loop, and closes all tracked connections.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using OBSCURAS.Log;

namespace OBSCURAS.ExternalComm
{
    /// <summary>
    /// カット機からのMDLコマンドを受け付けるTCPサーバー。
    /// 接続ごとに、届いたリクエストを一つずつ MdlCommandSwitcher.Call に渡す。
    /// </summary>
    internal static class MdlServer
    {
        private static readonly object objLock = new object();
        private static TcpListener _listener;
        private static readonly List<TcpClient> _clients = new List<TcpClient>();

        /// <summary>
        /// 待ち受けを開始する
        /// </summary>
        /// <param name="ip">待ち受けるIPアドレス（ProcSetting.IpAddress）</param>
        /// <param name="port">待ち受けるポート（ProcSetting.Port）</param>
        /// <returns>待ち受けできなければ false</returns>
        public static bool Start(string ip, int port)
        {
            lock (objLock)
            {
                // A second Start returns true and keeps the current listener, even when called
                // with a different address or port.
                if (_listener != null)
                {
                    return true;
                }
                TcpListener listener;
                try
                {
                    listener = new TcpListener(IPAddress.Parse(ip), port);
                    listener.Start();
                }
                catch (Exception ex)
                {
                    Loggg.ExceptionError(string.Format("MdlServer listen failed.({0}:{1})", ip, port), ex);
                    return false;
                }
                // Assigned only after Start succeeds, so a failed bind leaves _listener null and a
                // later Start can try again.
                _listener = listener;
                // The accept task gets this listener instance rather than the field, so Stop
                // clearing the field does not change what the task holds.
                Task.Run(() => Accept(listener));
                Loggg.Info(string.Format("MdlServer start.({0}:{1})", ip, port));
                return true;
            }
        }

        /// <summary>
        /// 待ち受けを停止し、接続中のクライアントを切断する
        /// </summary>
        public static void Stop()
        {
            lock (objLock)
            {
                if (_listener == null)
                {
                    return;
                }
                _listener.Stop();
                _listener = null;
                // Locks nest as objLock then _clients, and the other paths take only _clients.
                lock (_clients)
                {
                    foreach (TcpClient client in _clients)
                    {
                        client.Close();
                    }
                    _clients.Clear();
                }
                Loggg.Info("MdlServer stop.");
            }
        }

        private static void Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    // Blocks until a connection arrives; stopping the listener makes it throw,
                    // which ends the loop.
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // Stop() が呼ばれた
                    return;
                }
                lock (_clients)
                {
                    _clients.Add(client);
                }
                Task.Run(() => Receive(client));
            }
        }

        /// <summary>
        /// リクエストが届くたびに MdlCommandSwitcher.Call を呼ぶ。相手が切断したら終わる。
        /// </summary>
        private static void Receive(TcpClient client)
        {
            try
            {
                // Poll(-1) waits with no timeout, and a readable socket with no bytes available
                // means the peer closed, which ends the loop.
                NetworkStream stream = client.GetStream();
                // Call is entered only once a request has arrived, since its reply budget starts
                // before its read.
                while (client.Client.Poll(-1, SelectMode.SelectRead) && client.Available > 0)
                {
                    MdlCommandSwitcher.Call(client, stream);
                }
            }
            catch (Exception ex)
            {
                Loggg.ExceptionError("MdlServer receive failed.", ex);
            }
            finally
            {
                // Runs on every exit, normal or failed, so the connection is always untracked and
                // closed.
                lock (_clients)
                {
                    _clients.Remove(client);
                }
                client.Close();
            }
        }
    }
}
