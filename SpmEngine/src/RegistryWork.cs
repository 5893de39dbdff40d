/*
 * Reads and writes values under a per-user registry key at ApplicationInfo.RegistryRoot, with
 * keyname appended directly when given. Booleans are stored as 1 or 0 and FormState as its integer
 * form. Getters return the caller's default when access is denied or the stored type does not
 * match. Dispose closes the key.
 */
using System;
using Microsoft.Win32;

namespace SpmEngine
{
	public class RegistryWork : IDisposable
	{
        public static RegistryWork self;

        RegistryKey regkey;

        public RegistryWork()
        {
            regkey = Registry.CurrentUser.CreateSubKey(ApplicationInfo.RegistryRoot);
        }

        public RegistryWork(string keyname) 
        {
            // keyname is concatenated without a separator, so it must bring its own leading
            // separator if one is needed.
            regkey = Registry.CurrentUser.CreateSubKey(ApplicationInfo.RegistryRoot + keyname);
        }

        public void SetValue(string valueName, object value)
        {
            // A null name or value is ignored, and nothing is written.
            if (value == null || valueName == null)
            {
                return;
            }

            try
            {
                if (value is FormState)
                {
                    regkey.SetValue(valueName, ((FormState)value).ToInt());
                }
                else if (value is int)
                {
                    regkey.SetValue(valueName, (int)value);
                }
                else if (value is bool)
                {
                    regkey.SetValue(valueName, (bool)value ? 1 : 0);
                }
                else if (value is string)
                {
                    regkey.SetValue(valueName, (string)value);
                }
                else
                {
                    // NotSupportedException is not one of the caught types, so it reaches the
                    // caller.
                    throw new NotSupportedException(value.GetType().ToString());
                }
            }
            catch (System.Security.SecurityException) { }
            catch (UnauthorizedAccessException) { }
            catch (ArgumentException) { }
        }

        public int GetInt(string valueName, int defaultValue)
        {
            try
            {
                // A missing value returns the boxed default; a value of another registry type
                // fails the cast and also returns the default.
                return (int)regkey.GetValue(valueName, defaultValue);
            }
            catch (System.Security.SecurityException)
            {
                return defaultValue;
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
        }

        public byte[] GetBinary(string valueName)
        {
            try
            {
                // Null if the value is missing or is not binary.
                return (byte[])regkey.GetValue(valueName, null);
            }
            catch (System.Security.SecurityException)
            {
                return null;
            }
            catch (InvalidCastException)
            {
                return null;
            }
        }

        public FormState GetFormState(string valueName)
        {
            // The stored int is reinterpreted as uint, so a stored -1 becomes 4294967295 in an
            // unchecked context; a missing value gives 0.
            uint val = (uint)GetInt(valueName, 0);
            FormState state = new FormState(val);
            return state;
        }

        public bool GetBool(string valueName, bool defaultValue)
        {
            try
            {
                // The default is encoded as 1 or 0 to match what SetValue writes; any nonzero
                // stored value reads as true.
                int val = (int)regkey.GetValue(valueName, defaultValue ? 1 : 0);
                return (val == 0) ? false : true;
            }
            catch (System.Security.SecurityException)
            {
                return defaultValue;
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
        }

        public string GetString(string valueName, string defaultValue)
        {
            try
            {
                return (string)regkey.GetValue(valueName, defaultValue);
            }
            catch (System.Security.SecurityException)
            {
                return defaultValue;
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
        }

        public void Dispose()
        {
            if (regkey != null)
            {
                regkey.Close();
            }
        }
    }
}
