/*
 * Keeps a per-machine station identifier in the Windows registry, in a subkey of
 * HKEY_LOCAL_MACHINE\SOFTWARE named by _reg_keyName. setNewStationID writes a fresh GUID string
 * and getStationID reads it back. Both work at the global level, on that subkey itself rather than
 * on its _reg_appkeyname child. Reads open keys read-only and return null when a key or value is
 * missing. Writes open keys writable and create any that are missing, which needs write access to
 * HKLM. Both wrap failures in a new Exception that keeps the original as its inner exception.
 */
using System;
using Microsoft.Win32;

namespace SolviTec.Utils
{
	internal class MSWWreg
	{
		internal const string _reg_keyName = "djfg";
		internal const string _reg_appkeyname = "MSW1";
		internal const string _reg_guidKeyName = "MSWStationGUID";

		internal static string getStationID()
		{
			// Null means the subkey or the value does not exist yet, and the caller gets a null
			// string.
			object ret = getValueFromRegistry(_reg_guidKeyName, true);
			if (ret == null)
			{
				return null;
			}

			return ret.ToString();
		}
		internal static void setNewStationID()
		{
			// Each call replaces any stored ID with a newly generated GUID.
			setValueInRegistry(_reg_guidKeyName, Guid.NewGuid().ToString(), true);
		}

		private static object getValueFromRegistry(string key, bool globalLevel)
		{
			object ret = null;
			try
			{
				// If the subkey is missing, regKeyObj is null and ret stays null, so the result is
				// null and no exception is thrown.
				using (RegistryKey regbase = Registry.LocalMachine.OpenSubKey("SOFTWARE"))
				using (RegistryKey regKeyObj = regbase.OpenSubKey(_reg_keyName))
				if (regKeyObj != null)
				{
					if (!globalLevel)
					{
						using (RegistryKey myappkey = regKeyObj.OpenSubKey(_reg_appkeyname))
						if (myappkey != null)
						{
							ret = myappkey.GetValue(key);
						}
					}
					else
					{
						ret = regKeyObj.GetValue(key);
					}

				}
			}
			catch (System.Security.SecurityException sex)
			{
				// A SecurityException, meaning no registry permission, gets its own message, and
				// every other failure goes to the general catch below.
				throw new Exception("Aplikacija nema pravo pristupa registru podešavanja operativnog sistema.", sex);
			}
			catch (Exception exo)
			{
				throw new Exception("Pribavljanje vrednosti iz registra podešavanja operativnog sistema nije uspelo.", exo);
			}
			return ret;
		}

		private static void setValueInRegistry(string key, object value, bool globalDomain)
		{
			RegistryKey regbase = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
			RegistryKey regKeyObj = regbase.OpenSubKey(_reg_keyName, true);
			try
			{
				// On the first write the subkey does not exist yet and is created here.
				if (regKeyObj == null) { regKeyObj = regbase.CreateSubKey(_reg_keyName); }
				if (regKeyObj != null)
				{
					if (!globalDomain)
					{
						RegistryKey myappkey = regKeyObj.OpenSubKey(_reg_appkeyname, true);
						if (myappkey == null) { myappkey = regKeyObj.CreateSubKey(_reg_appkeyname); }
						if (myappkey != null) { myappkey.SetValue(key, value); myappkey.Close(); }

					}
					else
					{
						regKeyObj.SetValue(key, value);
					}

				}
			}
			catch (System.Security.SecurityException sex)
			{
				throw new Exception("Aplikacija nema pravo pristupa registru podešavanja operativnog sistema.", sex);
			}
			catch (Exception exo)
			{
				throw new Exception("Upisivanje vrednosti u registar podešavanja operativnog sistema nije uspelo.", exo);
			}
			finally
			{
				// Runs whether or not the write succeeded, so both keys are always closed.
				if (regKeyObj != null) { regKeyObj.Close(); }
				regbase.Close();
			}
		}
	}
}
