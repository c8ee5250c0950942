/*
 * Runs one background loop that asks CutDeviceSettingsFactory for the configured cut device every
 * 3 s and stores in SystemConditionContainer whether one came back. The single instance is created
 * on first use, and starting and stopping share its lock. A start does nothing while a loop
 * exists; a stop cancels the loop and blocks until it ends, and after that the loop can be started
 * again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using OBSCURAS.Controllers;
using OBSCURAS.Log;
using OBSCURAS.SetteingFactory;

namespace OBSCURAS.ExternalComm
{
    /// <summary>
    /// カット機との接続を定期的に確認する。結果は SystemConditionContainer.IsConnectCFX で参照する。
    /// </summary>
    public class CommunicationSequencer
    {
        /// <summary>
        /// 接続確認の間隔（ミリ秒）
        /// </summary>
        private const int COMM_CHECK_INTERVAL_MILLISECONDS = 3000;

        /// <summary>
        /// One lock covers instance creation, start and stop, so a start and a stop cannot
        /// interleave.
        /// </summary>
        private static readonly object objLock = new object();
        private static CommunicationSequencer _CommunicationSequencer;
        private CancellationTokenSource _cancellationTokenSource;
        private Task _commCheckTask;

        private CommunicationSequencer()
        {
        }

        public static CommunicationSequencer GetInstance()
        {
            lock (objLock)
            {
                if (_CommunicationSequencer == null)
                {
                    _CommunicationSequencer = new CommunicationSequencer();
                }
                return _CommunicationSequencer;
            }
        }

        /// <summary>
        /// 接続確認タスクを開始する（実行中なら何もしない）
        /// </summary>
        public void StartCommCheckTask()
        {
            lock (objLock)
            {
                if (_commCheckTask != null)
                {
                    return;
                }
                _cancellationTokenSource = new CancellationTokenSource();
                CancellationToken token = _cancellationTokenSource.Token;
                // The loop gets only this token, so a later start with a new source cannot affect
                // an old loop.
                _commCheckTask = Task.Run(() => CommCheck(token));
                Loggg.Info("CommCheckTask start.");
            }
        }

        /// <summary>
        /// 接続確認タスクを停止する
        /// </summary>
        public void StopCommCheckTask()
        {
            lock (objLock)
            {
                if (_commCheckTask == null)
                {
                    return;
                }
                // Cancel ends the interval wait at once, but Wait may still block until a lookup
                // in progress returns. Clearing the task afterwards lets StartCommCheckTask create
                // a new source and task.
                _cancellationTokenSource.Cancel();
                _commCheckTask.Wait();
                _commCheckTask = null;
                Loggg.Info("CommCheckTask stop.");
            }
        }

        /// <summary>
        /// 設定されたカット機が接続中のデバイスにあるかを、停止されるまで一定間隔で確認する
        /// </summary>
        private void CommCheck(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // A null device counts as not connected.
                    SystemConditionContainer.UpdateConnectCFX(CutDeviceSettingsFactory.GetCutDevice() != null);
                }
                catch (Exception ex)
                {
                    Loggg.ExceptionError("CommCheck failed.", ex);
                    // A failed check is also recorded as not connected, and the loop continues.
                    SystemConditionContainer.UpdateConnectCFX(false);
                }
                // Waiting on the token's handle instead of sleeping lets a stop end the pause
                // immediately.
                token.WaitHandle.WaitOne(COMM_CHECK_INTERVAL_MILLISECONDS);
            }
        }
    }
}
