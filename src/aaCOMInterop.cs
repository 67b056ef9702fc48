using System;
using Microsoft.Win32;

namespace ElleLix.HistClient.Util
{
    /// <summary>
    /// Writes and removes the registry keys that make a COM-visible class usable to script and
    /// container hosts; called from the classes' ComRegisterFunction and ComUnregisterFunction.
    /// </summary>
    public static class aaCOMInterop
    {
        // Component categories "safe for scripting" and "safe for initializing", which agree with
        // the controls' IObjectSafety answer.
        private const string SafeForScripting = "{7DD95801-9882-11CF-9FA9-00AA006C42C4}";
        private const string SafeForInitializing = "{7DD95802-9882-11CF-9FA9-00AA006C42C4}";
        private const string ImplementedCategories = "Implemented Categories";

        // OLEMISC_RECOMPOSEONRESIZE | OLEMISC_CANTLINKINSIDE | OLEMISC_INSIDEOUT |
        // OLEMISC_ACTIVATEWHENVISIBLE | OLEMISC_SETCLIENTSITEFIRST
        private const string ControlMiscStatus = "131457";

        public static void ComRegister(Type t, bool isControl)
        {
            using (RegistryKey classKey = Registry.ClassesRoot.CreateSubKey(ClassKeyName(t)))
            {
                classKey.CreateSubKey(ImplementedCategories + "\\" + SafeForScripting).Close();
                classKey.CreateSubKey(ImplementedCategories + "\\" + SafeForInitializing).Close();

                if (isControl)
                {
                    classKey.CreateSubKey("Control").Close();
                    using (RegistryKey miscStatus = classKey.CreateSubKey("MiscStatus"))
                    {
                        miscStatus.SetValue("", ControlMiscStatus);
                    }
                }
            }
        }

        public static void ComUnregister(Type t)
        {
            using (RegistryKey classKey = Registry.ClassesRoot.OpenSubKey(ClassKeyName(t), true))
            {
                if (classKey == null)
                {
                    return;
                }

                classKey.DeleteSubKey(ImplementedCategories + "\\" + SafeForScripting, false);
                classKey.DeleteSubKey(ImplementedCategories + "\\" + SafeForInitializing, false);
                classKey.DeleteSubKey("Control", false);
                classKey.DeleteSubKey("MiscStatus", false);
            }
        }

        private static string ClassKeyName(Type t)
        {
            return "CLSID\\" + t.GUID.ToString("B").ToUpperInvariant();
        }
    }
}
