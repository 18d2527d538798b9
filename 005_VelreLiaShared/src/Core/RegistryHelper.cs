/*
 * Reads typed settings from one registry subkey, looking in the current-user hive first and
 * falling back to the local-machine hive of the chosen view.
 */
using System;
using Microsoft.Win32;

namespace VelreLia.Shared.Core
{
    
    public class RegistryHelper
    {
        RegistryView _registryView;
        RegistryKey _registrySubKeyCU;
        RegistryKey _registrySubKeyLM;

        public RegistryHelper(RegistryView registryView, string subKey)
        {
            _registryView = registryView;
            // OpenSubKey gives null when the subkey is missing; the null-conditional calls in
            // ReadValue then skip that hive.
            _registrySubKeyCU = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, registryView).OpenSubKey(subKey);
            _registrySubKeyLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView).OpenSubKey(subKey);
        }

        public T ReadKey<T>(
         string name, T defaultValue = default(T)) where T : IConvertible
        {
            T result = defaultValue;
            try
            {
                var val = ReadValue(name, null);
                if (val != null)
                    result = (T)Convert.ChangeType(val, typeof(T));
            }
            catch (Exception)
            {
            }
            return result;
        }

        object ReadValue(string valueKeyName, object defaultVal)
        {
            // open Reg key
            try
            {
                var val1 = _registrySubKeyCU?.GetValue(valueKeyName);
                if (val1 != null)
                    return val1;

                return _registrySubKeyLM?.GetValue(valueKeyName, defaultVal);
            }
            catch
            {
                // Any read error yields null, which ReadKey turns into its default.
                return null;
            }
        }
    }
}
