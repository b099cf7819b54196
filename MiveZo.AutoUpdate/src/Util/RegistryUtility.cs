/*
 * Static helpers for the Windows registry under LocalMachine and CurrentUser. The sub-key listings
 * open the parent read-only, open each child for read/write, close the parent and return the
 * children; a missing parent gives an empty array. Callers own every returned key and must close
 * it. Values are written as binary and read back as stored; both helpers ignore a null key.
 */
using Microsoft.Win32;

namespace MiveZo.Util
{
    public class RegistryUtility
    {
        public static RegistryKey[] GetLocalMachineSubKeys(string parentKeyName)
        {
            RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(parentKeyName);
            if (parentKey == null)
            {
                return new RegistryKey[0];
            }
            string[] names = parentKey.GetSubKeyNames();
            RegistryKey[] subKeys = new RegistryKey[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // A sub-key deleted after its name was read is returned as a null entry.
                subKeys[i] = parentKey.OpenSubKey(names[i], RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            parentKey.Close();
            return subKeys;
        }

        public static RegistryKey[] GetCurrentUserSubKeys(string parentKeyName)
        {
            RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(parentKeyName);
            if (parentKey == null)
            {
                return new RegistryKey[0];
            }
            string[] names = parentKey.GetSubKeyNames();
            RegistryKey[] subKeys = new RegistryKey[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                subKeys[i] = parentKey.OpenSubKey(names[i], RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            parentKey.Close();
            return subKeys;
        }
        public static RegistryKey GetLocalMachineSubKey(string keyName)
        {
            return Registry.LocalMachine.OpenSubKey(keyName,RegistryKeyPermissionCheck.ReadWriteSubTree);
        }
        public static RegistryKey CreateLocalMachineSubKey(string keyName)
        {
            return Registry.LocalMachine.CreateSubKey(keyName);
        }

        public static void WriteSubKeyValue(RegistryKey key, string name, object value)
        {
            if (key != null)
            {
                // The Binary kind requires a byte array; any other value type makes SetValue throw
                // ArgumentException.
                key.SetValue(name, value, RegistryValueKind.Binary);
            }
        }

        public static object ReadSubKeyValue(RegistryKey key, string name)
        {
            if (key != null)
            {
                return key.GetValue(name);
            }
            return null;
        }

    }
}
