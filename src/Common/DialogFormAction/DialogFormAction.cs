/*
 * Runs the camera setting form's closing work from a deep-copied snapshot of the form's state, so
 * later changes to the caller's config object do not affect it. IsCameraSettingClosing is set at
 * the start and cleared in the finally block. When the camera is open and closing writes are
 * enabled, it does one of two things. A Yes result writes the settings JSON and saves the camera
 * parameters; any other result resets the camera to defaults. When the camera is in use, it is
 * closed and reopened. The communication check task is restarted on every exit.
 */
using log4net.Appender;
using OBSCURAS.Controllers;
using OBSCURAS.Json;
using static OBSCURAS.Json.CameraSettingJson;
using OBSCURAS.Log;
using OBSCURAS.SetteingFactory;
using System;
using System.Reflection;
using System.Windows.Forms;

namespace OBSCURAS.Common.DialogFormAction
{  
  internal class CameraSettingFormClosingAction : IBackgroundAction
  {
    private CameraSettingFormClosingConfig _config = new CameraSettingFormClosingConfig();
    public CameraSettingFormClosingAction(CameraSettingFormClosingConfig config)
    {
      _config = Utility.DeepCopy<CameraSettingFormClosingConfig>(config);
    }
    public void ExeAction()
    {
      try
      {
        FlagContainer.IsCameraSettingClosing = true;
        if (OBSCURAS.Camera.CameraCommand.IsOpend)
        {
          if (_config.WriteOfClosed)
          {
            // With the camera checkbox on but FlagCameraUsed false, nothing is saved or reset.
            if (_config.CbxUseCamera && !_config.FlagCameraUsed)
            {
            }
            else
            {
              if (_config.Result == DialogResult.Yes)
              {
                try
                {
                  Const cnst = new Const();

                  // 保存名を作成
                  string cameraIdUsed = GetCameraIdUsedFileName();
                  // For camera ID "00:11:22" this gives "CameraParameter_001122_<timestamp>.json",
                  // with the timestamp formatted by SaveImageFormat.
                  string outputFileName = string.Format("CameraParameter_{0}_{1}.json",
                    cameraIdUsed, System.DateTime.Now.ToString(_config.SaveImageFormat));
                  var outputPath = System.IO.Path.Combine(cnst.DEFULT_DIRECTORY_OUTPUT_CAMERA_SETTING,
                    outputFileName);

                  // JSON保存
                  if (!SaveJson(outputPath))
                  {
                    MessageBox.Show(OBSCURAS.Properties.Resources.ErrorMessageFailedSaveParameterFile,
                      OBSCURAS.Properties.Resources.ErrorMessageTitle);
                  }
                }
                catch (Exception ex)
                {
                  MessageBox.Show(OBSCURAS.Properties.Resources.ErrorMessageFailedSaveParameterFile,
                    OBSCURAS.Properties.Resources.ErrorMessageTitle);
                  Loggg.ExceptionError("Failed save parameter file.", ex);
                }
                
                SaveParam();
              }
              else
              {
                // Any result other than Yes restores defaults instead of saving, choosing Galtenex
                // or camera defaults by InitGaltenexParam.
                if (_config.InitGaltenexParam)
                {
                  OBSCURAS.Camera.CameraCommand.Getinstance().SetDefaultGaltenexParameter();
                }
                else
                {
                  OBSCURAS.Camera.CameraCommand.Getinstance().SetDefaultCameraParameter();
                }
              }
            }
          }
        }

        // Closing before OpenCamera reconnects the camera with the current cut device settings.
        if (_config.CbxUseCamera && _config.FlagCameraUsed)
        {
          if (OBSCURAS.Camera.CameraCommand.IsOpend)
          {
            OBSCURAS.Camera.CameraCommand.Getinstance().CloseCamera();
          }

          var cutDevice = CutDeviceSettingsFactory.GetCutDevice();
          // The open is attempted even with no cut device when both form-load connection flags are
          // true.
          if (cutDevice != null || (_config.ConnectedDeviceFormLoad && _config.ConnectedCameraFormLoad))
          {
            OBSCURAS.Camera.CameraCommand.Getinstance().OpenCamera(cutDevice);
            if (!OBSCURAS.Camera.CameraCommand.IsOpend)
            {
              Loggg.Error("Camera connect failed. " + GetType().Name + "()." + MethodBase.GetCurrentMethod().Name + "()");
            }
          }
        }
      }
      catch (Exception ex)
      {
        Loggg.ExceptionError("CameraSettingForms closing.", ex);
      }
      finally
      {
        // Runs after exceptions too, so the check task restarts and the closing flag is cleared in
        // every case.
        ExternalComm.CommunicationSequencer.GetInstance().StartCommCheckTask();
        FlagContainer.IsCameraSettingClosing = false;
      }
    }

    /// <summary>
    /// Returns false only when the write throws, after logging the exception.
    /// </summary>
    private bool SaveJson(string outputPath)
    {
      try
      {
        Utility.WriteJson<CameraSettingRoot>(_config.CameraSettingRoot, outputPath);
      }
      catch (Exception ex)
      {
        Loggg.ExceptionError("Failed save camerasetting file", ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Uses the live connected ID when the camera checkbox is off and LastCameraID when it is on;
    /// colons are removed because Windows file names cannot contain them. A null or empty ID gives
    /// an empty string.
    /// </summary>
    private string GetCameraIdUsedFileName()
    {
      string cameraIdUsed = string.Empty;
      string fileId = string.Empty;
      if (!_config.CbxUseCamera)
      {
        cameraIdUsed = OBSCURAS.Camera.CameraCommand.Getinstance().ConnectCameraId;
      }
      else
      {
        cameraIdUsed = _config.LastCameraID;
      }

      if (!string.IsNullOrEmpty(cameraIdUsed))
      {
        fileId = cameraIdUsed.Replace(":", "");
      }

      return fileId;
    }

    /// <summary>
    /// Reads exposure, gain and white-balance nodes from the camera before SaveCameraParam. Gain is
    /// read once for GainSelector entry 0 and once for entry 1, leaving the selector at 1.
    /// BalanceRatio is read for selector entries 0, 3 and 4. Exceptions are logged and swallowed,
    /// so the save still proceeds.
    /// </summary>
    private void GetCameraParameter()
    {
      OBSCURAS.Camera.CameraCommand cameraCommand = OBSCURAS.Camera.CameraCommand.Getinstance();
      try
      {
        if (cameraCommand != null)
        {
          cameraCommand.GetEnumValue("ExposureMode");
          cameraCommand.GetEnumValue("ExposureAuto");
          cameraCommand.GetFloatValue<Sentech.GenApiDotNET.FloatNode>("ExposureTime");
          cameraCommand.GetFloatValue<Sentech.GenApiDotNET.FloatNode>("ExposureAutoLimitMin");
          cameraCommand.GetFloatValue<Sentech.GenApiDotNET.FloatNode>("ExposureAutoLimitMax");
          cameraCommand.GetIntegerValue<Sentech.GenApiDotNET.IntegerNode>("AutoLuminanceTarget");

          cameraCommand.GetEnumValue("GainAuto");
          cameraCommand.SetEnumParameter("GainSelector", 0);
          cameraCommand.GetFloatValue<Sentech.GenApiDotNET.FloatNode>("Gain");
          cameraCommand.SetEnumParameter("GainSelector", 1);
          cameraCommand.GetFloatValue<Sentech.GenApiDotNET.FloatNode>("Gain");
          cameraCommand.GetFloatValue<Sentech.GenApiDotNET.FloatNode>("GainAutoLimitMin");
          cameraCommand.GetFloatValue<Sentech.GenApiDotNET.FloatNode>("GainAutoLimitMax");

          cameraCommand.GetEnumValue("BalanceWhiteAuto");
          cameraCommand.GetEnumAndNumericFloatParmeter("BalanceRatioSelector", "BalanceRatio", 0);
          cameraCommand.GetEnumAndNumericFloatParmeter("BalanceRatioSelector", "BalanceRatio", 3);
          cameraCommand.GetEnumAndNumericFloatParmeter("BalanceRatioSelector", "BalanceRatio", 4);
        }
      }
      catch (Exception ex)
      {
        Loggg.ExceptionError("Failed get parameter in camera", ex);
      }
    }

    private void SaveParam()
    {
      GetCameraParameter();
      // The flag passed is true whenever CameraAdjustmentFunctionMode is nonzero.
      OBSCURAS.Camera.CameraCommand.Getinstance().SaveCameraParam(
        AppSettingJson.GetAppSettingRoot().AppSetting.CameraAdjustmentFunctionMode != 0);
    }
  }
  /// <summary>
  /// Holds the form state that CameraSettingFormClosingAction copies in its constructor and then
  /// reads while closing.
  /// </summary>
  [Serializable]
  public class CameraSettingFormClosingConfig
  {
    public string LastCameraID { get; set; }
    public DialogResult Result { get; set; }
    public bool WriteOfClosed { get; set; }
    public bool CbxUseCamera { get; set; }
    public bool FlagCameraUsed { get; set; }
    public bool InitGaltenexParam { get; set; }
    public bool ConnectedDeviceFormLoad { get; set; }
    public bool ConnectedCameraFormLoad { get; set; }
    public string SaveImageFormat { get; set; }
    internal CameraSettingRoot CameraSettingRoot { get; set; }
  }
}
