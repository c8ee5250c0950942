/*
 * Configures a Sentech camera through its GenICam node map. UpdateCameraSetting selects user set
 * 1, runs the load command so that set becomes active, and only then changes the pixel format, so
 * the load cannot replace the new format. SetDefaultCameraSetting selects the entry named Default
 * and loads it only when the nodes are writable. Both entry points log and swallow any exception,
 * so callers get no signal that a step failed.
 */
using System;
using Sentech.GenApiDotNET;
using Sentech.StApiDotNET;

namespace OBSCURAS
{
    internal class CameraSettings
    {
        const string USER_SET_SELECTOR = "UserSetSelector";
        const string USER_SET_TARGET = "UserSet1";
        const string USER_SET_LOAD = "UserSetLoad";
        const string PIXEL_FORMAT = "PixelFormat";

        /// <summary>
        /// The helpers called here check no writability, so any exception from a step ends the
        /// sequence at that step and the later steps are skipped.
        /// </summary>
        internal static void UpdateCameraSetting(CStDevice device)
        {
            try
            {
                var deviceInfo = device.GetIStDeviceInfo();
                Log.Loggg.Debug($"Device Name is " + $"{deviceInfo.DisplayName} ");

                var deviceNodeMap = device.GetRemoteIStPort().GetINodeMap();

                SetEnumeration(deviceNodeMap, USER_SET_SELECTOR, USER_SET_TARGET);

                Execute(deviceNodeMap, USER_SET_LOAD);
                var featureBag = CStApiDotNet.CreateStFeatureBag();
                featureBag.StoreNodeMapToBag(deviceNodeMap);

                Enumeration(deviceNodeMap, PIXEL_FORMAT);
                DisplayEnumeration(deviceNodeMap, PIXEL_FORMAT);

            }
            catch (Exception ex)
            {
                Log.Loggg.ExceptionError(ex.Message ?? "", ex);
            }
        }

        internal static void SetDefaultCameraSetting(CStDevice device)
        {
            try
            {
                var nodeMap = device.GetRemoteIStPort().GetINodeMap();

                var userSetSelector = nodeMap.GetNode<IEnum>(USER_SET_SELECTOR);

                if (userSetSelector.IsWritable)
                {
                    // The Default entry's numeric value comes back as a double and is cast to long
                    // because SetIntValue takes an integer.
                    double defaultValue = userSetSelector.GetEntryNode("Default").Value;
                    userSetSelector.SetIntValue((long)defaultValue, false);

                    var userLoadSetter = nodeMap.GetNode<ICommand>(USER_SET_LOAD);
                    // The load runs only when both the selector and the command are writable;
                    // otherwise nothing beyond the selector changes.
                    if (userLoadSetter.IsWritable)
                    {
                        userLoadSetter.Execute();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Loggg.ExceptionError(ex.Message ?? "", ex);
            }
        }

        static void Execute(INodeMap nodeMap, string commandName)
        {
            ICommand command = nodeMap.GetNode<ICommand>(commandName);
            command.Execute();
        }

        static void SetEnumeration(INodeMap nodeMap, string enumerationName, string valueName)
        {
            IEnum enumeration = nodeMap.GetNode<IEnum>(enumerationName);
            enumeration.StringValue = valueName;
        }

        static void DisplayEnumeration(INodeMap nodeMap, string enumerationName)
        {

            IEnum enumeration = nodeMap.GetNode<IEnum>(enumerationName);

            Log.Loggg.Debug($"Change pixel format. Current format is {enumeration}");
        }

        /// <summary>
        /// Picks the entry at index 39, and only when the node is writable and has at least 40
        /// entries; otherwise the format stays as the loaded user set left it.
        /// </summary>
        static void Enumeration(INodeMap nodeMap, string enumerationName)
        {
            IEnum enumeration = nodeMap.GetNode<IEnum>(enumerationName);

            if (enumeration.IsWritable)
            {
                if ((40 - 1) < enumeration.Entries.Length)
                {
                    var item = enumeration.Entries[(40 - 1)];
                    ((IValue)enumeration).FromString(item);
                }
            }
        }
    }
}
