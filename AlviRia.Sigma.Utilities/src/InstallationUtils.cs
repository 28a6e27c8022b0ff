/*
 * Reports whether the registry classes root holds a .sig key.
 */
using Microsoft.Win32;

namespace AlviRia.Sigma.Utilities
{
	public static class InstallationUtils
	{
		public static bool IsSigmaInstalled()
		{
			bool result = false;
			// Any exception during the lookup leaves the result false.
			try
			{
				result = (Registry.ClassesRoot.OpenSubKey(".sig") != null);
			}
			catch {}

			return result;
		}
	}
}
