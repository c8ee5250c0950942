/*
 * Looks up a camera's ID and IP address by talking to a cut device over an MdlClient connection
 * built from the device's IP address and port. The CutDevice overloads parse the port, open the
 * client, delegate to the MdlClient overloads and close the client in a finally block. An IP
 * lookup sends the camera-ID request, finds the device row for that ID through CameraCommand and
 * takes its third field. When the app setting selects the camera config, the IP comes straight
 * from CameraDeviceJson and no connection is made.
 */
using OBSCURAS.ExternalComm;
using OBSCURAS.ExternalComm.Data.Logic;
using OBSCURAS.Json;
using OBSCURAS.Log;
using OBSCURAS.SetteingFactory;
using System;

namespace OBSCURAS.Camera
{
  class CameraAccess
  {
    /// <summary>
    /// カメラIDを探索する
    /// </summary>
    /// <param name="CutDevice"></param>
    /// <returns></returns>
    public string SearchCameraId(CutDevice CutDevice)
    {
      MdlClient client = null;
      try
      {
        int port;
        // A non-numeric port such as "abc" is logged and returns null before any connection is
        // attempted.
        if (!int.TryParse(CutDevice.Port, out port))
        {
          Loggg.Error("Please check device settings.(port)");
          return null;
        }
        client = MdlClient.GetInstance(CutDevice.IPAddress, port);
        return SearchCameraId(client);
      }
      catch (Exception ex)
      {
        Loggg.ExceptionError(ex.ToString(), ex);
        return null;
      }
      finally
      {
        // Close errors are caught and only logged, so they never replace the method's return value
        // or its exception handling.
        try
        {
          if (client != null)
          {
            client.Close();
          }
        }
        catch (Exception ex)
        {
          Loggg.Error(ex.ToString());
        }
      }
    }
    /// <summary>
    /// カメラIDを探索する
    /// </summary>
    /// <param name="client"></param>
    /// <returns></returns>
    public string SearchCameraId(MdlClient client)
    {
      MdlClientLogic logic = new MdlClientLogic();
      string cameraId;
      logic.SendCameraid(client, out cameraId);
      return cameraId;
    }

    /// <summary>
    /// カメラのIPアドレスを取得する
    /// </summary>
    /// <param name="client"></param>
    /// <returns></returns>
    public string SearcIpAddress(MdlClient client, out string cameraId, TokenTransporter tokenTransporter=null)
    {
      // Cleared first so every early return, including the camera-config path, leaves cameraId
      // null.
      cameraId = null;
      if (AppSettingJson.IsUseCameraConfig())
      {
        Loggg.Info("[Warning] Use Camera Config");
        return CameraDeviceJson.GetInstance()?.CameraDeviceRootItem?.CameraDevice?.IPAddress;
      }

      string ipAddress = null;
      try
      {
        MdlClientLogic logic = new MdlClientLogic();

        // A cancellation request between any two steps returns null; this needs a non-null token.
        if (IsCanceled(tokenTransporter))
        {
          return null;
        }

        logic.SendCameraid(client, out cameraId);

        if (IsCanceled(tokenTransporter))
        {
          return null;
        }

        // Null when no device matches the ID; otherwise element 2 of the row is taken as the IP
        // address.
        string[] item = OBSCURAS.Camera.CameraCommand.GetDeviceById(cameraId);

        if (IsCanceled(tokenTransporter))
        {
          return null;
        }

        if (item != null)
        {
          ipAddress = item[2];
        }
        return ipAddress;
      }
      catch (Exception ex)
      {
        // On an exception the result is null, though cameraId may already hold the value set by
        // SendCameraid.
        Loggg.ExceptionError("Search IP Address Exception", ex);
      }
      return null;
    }

    /// <summary>
    /// カメラのIPアドレスを取得する
    /// </summary>
    /// <param name="CutDevice"></param>
    /// <returns></returns>
    public string SearcIpAddress(CutDevice CutDevice, out string cameraId, TokenTransporter tokenTransporter = null)
    {
      cameraId = null;
      if (AppSettingJson.IsUseCameraConfig())
      {
        Loggg.Info("[Warning] Use Camera Config");
        return CameraDeviceJson.GetInstance()?.CameraDeviceRootItem?.CameraDevice?.IPAddress;
      }

      // A null argument falls back to the configured cut device, and there is nothing to search
      // when none is configured.
      if (CutDevice == null)
      {
        CutDevice = CutDeviceSettingsFactory.GetCutDevice();
        if (CutDevice == null)
        {
          return null;
        }
      }
      int port;
      if (!int.TryParse(CutDevice.Port, out port))
      {
        Loggg.Error("Please check device settings.(port)");
        return null;
      }

      MdlClient client = null;
      try
      {
        if (IsCanceled(tokenTransporter))
        {
          return null;
        }

        client = MdlClient.GetInstance(CutDevice.IPAddress, port);

        if (IsCanceled(tokenTransporter))
        {
          return null;
        }

        // The token is not passed on, so cancellation is only checked before and after connecting.
        return SearcIpAddress(client, out cameraId);
      }
      catch (Exception ex)
      {
        Loggg.ExceptionError(ex.ToString(), ex);
        return null;
      }
      finally
      {
        try
        {
          if (client != null)
          {
            client.Close();
          }
        }
        catch (Exception ex)
        {
          Loggg.Error(ex.ToString());
        }
      }
    }

    /// <summary>
    /// A null token never counts as canceled.
    /// </summary>
    private bool IsCanceled(TokenTransporter tokenTransporter)
    {
      if (tokenTransporter != null)
      {
        if (tokenTransporter.Token.IsCancellationRequested)
        {
          return true;
        }
        return false;
      }
      return false;
    }
  }
}
