/*
 * Reads the Java runtime installation from the machine-wide registry. The CurrentVersion value
 * under the JavaSoft runtime key names the version, and the subkey of that name holds JavaHome.
 * Each method reopens the key into the shared reg field, closes it again, and turns registry
 * failures into JREException with the cause attached.
 */
using System;
using Microsoft.Win32;

namespace PrintClient
{
    class JRE
    {
        RegistryKey reg;
        private String keyHome = "SOFTWARE\\JavaSoft\\Java Runtime Environment";
        private String valueCurrentVersion = "CurrentVersion";
        private String valueJavaHome = "JavaHome";
        private String javaHome = "";
        private String currentVersion = "";

        public JRE()
        {

        }

        // Is the Java Runtime Environment installed?
        public Boolean isInstalled()
        {
            // Only the key's absence gives false; an error while opening it throws instead.
            try
            {
                reg = Registry.LocalMachine.OpenSubKey(keyHome);
                if (reg == null)
                    return false;
                reg.Close();
            }
            catch (Exception e)
            {
                throw new JREException("Can't open registry key to detect a proper JRE.", e);
            }

            return true;
        }

        public String getJavaVersion()
        {
            try
            {
                if (isInstalled())
                {
                    reg = Registry.LocalMachine.OpenSubKey(keyHome);
                    // A missing CurrentVersion value makes ToString throw NullReferenceException,
                    // which the general catch wraps.
                    currentVersion = reg.GetValue(valueCurrentVersion).ToString();
                    reg.Close();
                    return currentVersion;
                }
                else
                    throw new JREException("JRE is not installed.");
            }
            catch (JREException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new JREException("Can't open registry key to get the Java version.", e);
            }
        }
        
        
        public Boolean isOK(String version)
        {
            try
            {
                currentVersion = getJavaVersion();
                // Compares the first three characters as strings: 1.6 against 1.5 is greater, so
                // true, while 1.4 gives false. A version shorter than three characters makes
                // Substring throw, which is reported as a comparison failure.
                if (currentVersion.Substring(0, 3).CompareTo(version.Substring(0, 3)) < 0)
                    return false;
                else
                    return true;
            }
            catch (Exception e)
            {
                throw new JREException("Can't compare Java versions.", e);
            }
            
        }

        // Get the installation folder. (set by the installer and by the JRE)
        public String getJavaHome()
        {
            try
            {
                currentVersion = getJavaVersion();
                // The home sits under a subkey named after the version, e.g. Java Runtime
                // Environment\1.6; any failure on the way, including no JRE, is wrapped once more.
                reg = Registry.LocalMachine.OpenSubKey(keyHome + "\\" + currentVersion);
                Object home = reg.GetValue(valueJavaHome);
                reg.Close();
                javaHome = home.ToString();
            }
            catch (Exception e)
            {
                throw new JREException("Can't open registry key to get Java home directory.", e);
            }

            return javaHome;
        }
    }
}
