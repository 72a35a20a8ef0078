/*
 * Returns a per-install identifier: a random GUID created on the first call, stored in PlayerPrefs
 * under "DeviceId", and read back unchanged on later calls.
 */
using System;
using UnityEngine;

namespace Jaltalia
{
    public class DeviceId
    {
        public static string Get()
        {
            if (PlayerPrefs.HasKey("DeviceId"))
            {
                return PlayerPrefs.GetString("DeviceId");
            }
            else
            {
                var deviceId = Guid.NewGuid();
                var deviceIdString = deviceId.ToString();
                PlayerPrefs.SetString("DeviceId", deviceIdString);
                return deviceIdString;
            }
        }
    }
}
