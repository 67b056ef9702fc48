/*
 * Checks the picker's COM surface the way outside callers reach it. It finds and invokes by
 * reflection the static methods marked as COM register and unregister functions, then reads
 * HKEY_CLASSES_ROOT to see which keys under each class's CLSID appear and disappear. It also
 * queries the hosted picker's object safety and COM dispose entry points through their interfaces.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ElleLix.HistClient.Util;
using Microsoft.Win32;
using Xunit;

namespace ElleLix.HistClient.UI.Tests
{
    /// <summary>
    /// The COM surface, called as a registration tool and a script host call it.
    /// </summary>
    public class ComTests
    {
        private const string SafeForScripting = @"Implemented Categories\{7DD95801-9882-11CF-9FA9-00AA006C42C4}";
        private const string SafeForInitializing = @"Implemented Categories\{7DD95802-9882-11CF-9FA9-00AA006C42C4}";

        /// <summary>
        /// Single throws unless exactly one static method of the type carries the attribute, so a
        /// missing or duplicated registration function fails the test here; the type itself is
        /// passed as the only argument.
        /// </summary>
        private static void Call(Type type, Type attribute)
        {
            type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Single(method => method.IsDefined(attribute, false))
                .Invoke(null, new object[] { type });
        }

        private static bool HasKey(Type type, string name)
        {
            // The GUID is formatted with braces and upper-cased to match the key name; OpenSubKey
            // returns null when the key is absent, and that is all this checks.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + type.GUID.ToString("B").ToUpperInvariant() + @"\" + name))
            {
                return key != null;
            }
        }

        [Fact]
        public void RegistrationWritesAndRemovesTheClassKeys()
        {
            foreach (Type type in new[] { typeof(aaTimeRangePicker), typeof(aaDateRangeChangedArgs) })
            {
                // Both types are expected to gain the two safety categories, but only the control
                // also gets the Control and MiscStatus keys.
                bool isControl = type == typeof(aaTimeRangePicker);
                Call(type, typeof(ComRegisterFunctionAttribute));
                Assert.True(HasKey(type, SafeForScripting));
                Assert.True(HasKey(type, SafeForInitializing));
                Assert.Equal(isControl, HasKey(type, "Control"));
                Assert.Equal(isControl, HasKey(type, "MiscStatus"));

                // Unregistering must remove every key that registering added, for both types.
                Call(type, typeof(ComUnregisterFunctionAttribute));
                Assert.False(HasKey(type, SafeForScripting));
                Assert.False(HasKey(type, SafeForInitializing));
                Assert.False(HasKey(type, "Control"));
                Assert.False(HasKey(type, "MiscStatus"));
            }
        }

        [Fact]
        public void ScriptHostsFindThePickerSafeAndCanDisposeIt()
        {
            using (PickerHost host = new PickerHost())
            {
                Guid dispatch = new Guid("00020400-0000-0000-C000-000000000046");
                int supported, enabled;
                // The query must return 0 and report both untrusted-caller and untrusted-data
                // safety, and the enabled options must equal the supported ones.
                Assert.Equal(0, ((ObjectSafety.IObjectSafety)host.Picker).GetInterfaceSafetyOptions(ref dispatch, out supported, out enabled));
                Assert.Equal(ObjectSafety.INTERFACE_SAFETY_FOR_UNTRUSTED_CALLER | ObjectSafety.INTERFACE_SAFETY_FOR_UNTRUSTED_DATA, supported);
                Assert.Equal(supported, enabled);

                ((ICOMDisposable)host.Picker).COMDispose();
                // COMDispose, called through the interface as a script host would call it, must
                // dispose the control itself.
                Assert.True(host.Picker.IsDisposed);
            }
        }
    }
}
