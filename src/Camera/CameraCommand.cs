/*
 * Manages one camera through one shared instance. OpenCamera finds the device at the IP address
 * that CameraAccess reports for the cut device and loads its settings, and CloseCamera stops
 * grabbing and releases the device. Continuous grabbing is counted by GrabStatus users: the first
 * StartGrabTask starts a background loop that keeps replacing one latest frame under _FrameLock
 * and wakes any waiters, and the loop stops when the last user calls StopGrabTask or the camera
 * closes. TakeImage returns a copy of the next frame from that loop while it runs, and otherwise
 * grabs one frame directly. The node accessors read and write camera parameters by name on the
 * opened device.
 */
using OBSCURAS.Controllers;
using OBSCURAS.ImageProcessing;
using OBSCURAS.Json;
using OBSCURAS.Log;
using OpenCvSharp;
using Sentech.GenApiDotNET;
using Sentech.StApiDotNET;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static OBSCURAS.Common.CameraCommon;

namespace OBSCURAS.Camera
{
  /// <summary>
  /// カメラ操作
  /// </summary>
  public class CameraCommand
  {
    /// <summary>
    /// Timeout in ms for one image retrieval; WaitNextFrame waits twice this long, so a retrieval
    /// that times out still reports its error before the waiter gives up.
    /// </summary>
    private const int GRAB_TIMEOUT = 1000;
    private const string USER_SET_SELECTOR = "UserSetSelector";
    private const string USER_SET_DEFAULT = "UserSetDefault";
    private const string USER_SET_TARGET = "UserSet1";
    private const string USER_SET_SAVE = "UserSetSave";

    private static readonly CameraCommand _Instance = new CameraCommand();

    /// <summary>
    /// _DeviceLock covers open, close, starting and stopping the grab and direct grabs; _FrameLock
    /// guards the frame shared with the grab loop and is the Monitor that waiters sleep on.
    /// </summary>
    private readonly object _DeviceLock = new object();
    private readonly object _FrameLock = new object();
    // The grab task runs while at least one user has started it and not stopped it.
    private readonly HashSet<GrabStatus> _GrabUsers = new HashSet<GrabStatus>();
    private CStDevice _Device;
    private CutDevice _CutDevice;
    private Task _GrabTask;
    private CancellationTokenSource _GrabCancel;
    /// <summary>
    /// Owned here: the loop disposes the previous frame when it replaces it, so callers only ever
    /// receive clones.
    /// </summary>
    private Mat _Frame;
    private Exception _FrameError;
    /// <summary>
    /// Raised on every loop pass, whether it succeeded or failed; WaitNextFrame compares it to tell
    /// a new frame from one it has already seen.
    /// </summary>
    private long _FrameCount;

    public static bool IsOpend { get; private set; }
    /// <summary>The last grab failed.</summary>
    public static bool IsError { get; private set; }
    /// <summary>The grab task is running.</summary>
    public static bool IsRunning { get; private set; }

    public string ConnectCameraId { get; private set; }

    private CameraCommand()
    {
    }

    public static CameraCommand Getinstance()
    {
      return _Instance;
    }

    /// <summary>
    /// カメラIDからデバイス情報を取得する
    /// </summary>
    /// <returns>{ID, name, IP address}; null when no camera has that ID</returns>
    public static string[] GetDeviceById(string id)
    {
      return CStApiDotNet.GetIStDeviceInfoList().Where(x => x.ID == id)
        .Select(x => new string[] { x.ID, x.DisplayName, x.IPAddress }).FirstOrDefault();
    }

    /// <summary>
    /// カメラを接続する
    /// </summary>
    /// <param name="cutDevice">null: the cut device from settings</param>
    public void OpenCamera(CutDevice cutDevice)
    {
      lock (_DeviceLock)
      {
        try
        {
          // Returns without storing the new cutDevice, so a different device takes effect only
          // after CloseCamera.
          if (IsOpend)
          {
            return;
          }
          // Stored before the search so ReOpenCamera retries with the same argument even if this
          // open fails.
          _CutDevice = cutDevice;
          string cameraId;
          // The camera is matched by the IP address found for the cut device, not by the returned
          // camera ID, which is only logged.
          string ipAddress = new CameraAccess().SearcIpAddress(cutDevice, out cameraId);
          IStDeviceInfo deviceInfo = CStApiDotNet.GetIStDeviceInfoList().FirstOrDefault(x => x.IPAddress == ipAddress);
          if (deviceInfo == null)
          {
            Loggg.Error($"Camera not found. IP:{ipAddress} ID:{cameraId}");
            return;
          }
          _Device = CStApiDotNet.CreateStDevice(deviceInfo);
          CameraSettings.UpdateCameraSetting(_Device);
          ConnectCameraId = deviceInfo.ID;
          IsError = false;
          // Set only after the device is created and its settings are applied, so a failure in
          // either step leaves IsOpend false.
          IsOpend = true;
          Loggg.Info($"Camera opened. IP:{ipAddress} ID:{ConnectCameraId}");
        }
        catch (Exception ex)
        {
          // Errors are logged and not rethrown; callers learn the outcome from IsOpend.
          Loggg.ExceptionError("Failed open camera.", ex);
        }
      }
    }

    /// <summary>
    /// 前回のカット機でカメラを再接続する
    /// </summary>
    public void ReOpenCamera()
    {
      // Closing first is needed because OpenCamera returns at once while IsOpend is true.
      CloseCamera();
      OpenCamera(_CutDevice);
    }

    /// <summary>
    /// カメラを切断する (the grab task stops for all its users)
    /// </summary>
    public void CloseCamera()
    {
      lock (_DeviceLock)
      {
        try
        {
          // All users are dropped, so each StartGrabTask caller must start again after a reopen.
          _GrabUsers.Clear();
          StopTask(GRAB_TIMEOUT);
          IsOpend = false;
          ConnectCameraId = null;
          // The device is disposed only after the loop has been cancelled and waited on.
          _Device?.Dispose();
          _Device = null;
        }
        catch (Exception ex)
        {
          Loggg.ExceptionError("Failed close camera.", ex);
        }
      }
    }

    /// <summary>
    /// 連続撮影を開始する
    /// </summary>
    /// <param name="waitTime">ms to wait after starting</param>
    public void StartGrabTask(GrabStatus status, int waitTime)
    {
      lock (_DeviceLock)
      {
        if (!IsOpend)
        {
          Loggg.Error($"Grab not started, the camera is not open. ({status})");
          return;
        }
        // A HashSet keeps one entry per status, so starting twice with AppUsing is released by one
        // StopGrabTask(AppUsing). With MDLUsing also started, the loop keeps running until
        // MDLUsing stops too.
        _GrabUsers.Add(status);
        if (!IsRunning)
        {
          FlagContainer.IsGrabError = false;
          _GrabCancel = new CancellationTokenSource();
          CancellationToken token = _GrabCancel.Token;
          // The loop works on this captured device, not on the field.
          CStDevice device = _Device;
          _GrabTask = Task.Run(() => GrabLoop(device, token));
          IsRunning = true;
        }
      }
      // Sleeps outside the lock so other callers are not blocked; it sleeps even when the loop was
      // already running.
      Thread.Sleep(waitTime);
    }

    /// <summary>
    /// 連続撮影を終了する (the task stops once no user is left)
    /// </summary>
    /// <param name="waitTime">ms to wait at most for the task to end</param>
    public void StopGrabTask(GrabStatus status, int waitTime)
    {
      lock (_DeviceLock)
      {
        // Removing an absent status does nothing; with no users left StopTask runs, and it returns
        // at once when no task exists.
        _GrabUsers.Remove(status);
        if (_GrabUsers.Count == 0)
        {
          StopTask(waitTime);
        }
      }
    }

    /// <summary>
    /// 撮影する: the next frame of the grab task, or one frame grabbed now when it is not running
    /// </summary>
    /// <param name="isNotifyGrabError">a failed grab also sets FlagContainer.IsGrabError</param>
    public Mat TakeImage(bool isNotifyGrabError)
    {
      try
      {
        // The loop's frame is used while it runs, because a direct grab would compete with it for
        // the device.
        return IsRunning ? WaitNextFrame() : GrabNow();
      }
      catch (Exception)
      {
        IsError = true;
        if (isNotifyGrabError)
        {
          FlagContainer.IsGrabError = true;
        }
        // Rethrown with its original stack trace after the flags are set.
        throw;
      }
    }

    /// <summary>
    /// 撮影する (null when the grab fails)
    /// </summary>
    public Mat TakeImageReturnNull(bool isNotifyGrabError)
    {
      try
      {
        return TakeImage(isNotifyGrabError);
      }
      catch (Exception ex)
      {
        Loggg.ExceptionError("Failed take image.", ex);
        return null;
      }
    }

    public int GetEnumValue(string name)
    {
      return (int)GetNodeMap().GetNode<IEnum>(name).IntValue;
    }

    public double GetFloatValue<T>(string name) where T : FloatNode
    {
      return GetNodeMap().GetNode<T>(name).Value;
    }

    public long GetIntegerValue<T>(string name) where T : IntegerNode
    {
      return GetNodeMap().GetNode<T>(name).Value;
    }

    public void SetEnumParameter(string name, int value)
    {
      GetNodeMap().GetNode<IEnum>(name).SetIntValue(value, true);
    }

    public void SetFloatParameter(string name, double value)
    {
      GetNodeMap().GetNode<FloatNode>(name).Value = value;
    }

    public void SetIntegerParameter(string name, long value)
    {
      GetNodeMap().GetNode<IntegerNode>(name).Value = value;
    }

    /// <summary>
    /// セレクタを設定して値を取得する
    /// </summary>
    public double GetEnumAndNumericFloatParmeter(string enumName, string name, int value)
    {
      // The selector is set first because, under GenICam selector rules, the float node reports
      // the value for the selected entry.
      SetEnumParameter(enumName, value);
      return GetFloatValue<FloatNode>(name);
    }

    /// <summary>
    /// カメラの初期値に戻す
    /// </summary>
    public void SetDefaultCameraParameter()
    {
      CameraSettings.SetDefaultCameraSetting(_Device);
    }

    /// <summary>
    /// 保存済みのパラメータ(UserSet1)に戻す
    /// </summary>
    public void SetDefaultGaltenexParameter()
    {
      CameraSettings.UpdateCameraSetting(_Device);
    }

    /// <summary>
    /// パラメータをUserSet1に保存する。OpenCamera loads it.
    /// </summary>
    /// <param name="isStartUpSet">UserSet1 also becomes the set the camera itself starts with</param>
    public void SaveCameraParam(bool isStartUpSet)
    {
      INodeMap nodeMap = GetNodeMap();
      // UserSetSave writes to the selected set, so UserSet1 must be selected before the save runs.
      nodeMap.GetNode<IEnum>(USER_SET_SELECTOR).StringValue = USER_SET_TARGET;
      nodeMap.GetNode<ICommand>(USER_SET_SAVE).Execute();
      if (isStartUpSet)
      {
        nodeMap.GetNode<IEnum>(USER_SET_DEFAULT).StringValue = USER_SET_TARGET;
      }
      Loggg.Info("Camera parameter saved.");
    }

    private INodeMap GetNodeMap()
    {
      // Needs _Device, which is null before OpenCamera and after CloseCamera.
      return _Device.GetRemoteIStPort().GetINodeMap();
    }

    private void StopTask(int waitTime)
    {
      if (_GrabTask == null)
      {
        return;
      }
      // The loop checks the token only between grabs, so one retrieval may still be running. Even
      // if Wait times out, the task is forgotten and IsRunning is cleared, so the next
      // StartGrabTask starts a new loop.
      _GrabCancel.Cancel();
      _GrabTask.Wait(waitTime);
      _GrabTask = null;
      IsRunning = false;
    }

    private void GrabLoop(CStDevice device, CancellationToken token)
    {
      while (!token.IsCancellationRequested)
      {
        Mat frame = null;
        Exception error = null;
        try
        {
          // A failed grab does not end the loop; it is published as the frame error instead.
          frame = Grab(device);
        }
        catch (Exception ex)
        {
          error = ex;
          Loggg.ExceptionError("Failed grab.", ex);
        }
        lock (_FrameLock)
        {
          _Frame?.Dispose();
          _Frame = frame;
          _FrameError = error;
          // The count is raised and waiters are woken on errors too, so a waiting TakeImage throws
          // instead of waiting for a good frame.
          _FrameCount++;
          Monitor.PulseAll(_FrameLock);
        }
      }
    }

    private Mat WaitNextFrame()
    {
      lock (_FrameLock)
      {
        // Only a frame published after this call counts. For example, if the count is 7 on entry,
        // the wait ends when the loop makes it 8.
        long frameCount = _FrameCount;
        while (frameCount == _FrameCount)
        {
          // Wait releases the lock while sleeping; the loop checks the count again in case it
          // wakes with no new frame. No wake-up within 2000 ms raises a timeout.
          if (!Monitor.Wait(_FrameLock, GRAB_TIMEOUT * 2))
          {
            throw new TimeoutException("No frame from the grab task.");
          }
        }
        if (_FrameError != null)
        {
          throw new InvalidOperationException("Failed grab.", _FrameError);
        }
        IsError = false;
        // A clone, so the caller owns its Mat while the loop may dispose the original.
        return _Frame.Clone();
      }
    }

    private Mat GrabNow()
    {
      lock (_DeviceLock)
      {
        if (!IsOpend)
        {
          throw new InvalidOperationException("The camera is not open.");
        }
        Mat frame = Grab(_Device);
        IsError = false;
        return frame;
      }
    }

    private static Mat Grab(CStDevice device)
    {
      IStImage image = device.RetrieveImage(GRAB_TIMEOUT);
      byte[] bytes = image.GetByteArray();
      // A failed conversion becomes an exception, so callers of both grab paths see every failure
      // the same way.
      Mat frame = BasicProcessing.CreateMatFromBytes(ref bytes, ref image);
      if (frame == null)
      {
        throw new InvalidOperationException("Failed convert image.");
      }
      return frame;
    }
  }
}
