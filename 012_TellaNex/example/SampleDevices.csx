// Configures, in the registry, one board for the TellaNex example as the stand-ins read it
// (stubs/FDExtSrvdLib, stubs/SLGPISERVERDLib): its title engine "Board1 Keyer1", the preview of
// its output and its video input, and two GPI input signals. Run: csharp SampleDevices.csx
using Microsoft.Win32;

static class Reg
{
    public static void Set(string key, params object[] values)
    {
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"Software\PrivaDor-Nsk\" + key))
            for (int i = 0; i < values.Length; i += 2)
                k.SetValue((string)values[i], values[i + 1]);
    }
}

Reg.Set(@"FDExtSrvd\Objects\0", "Board", "Board1", "RegName", "Keyer1", "FriendlyName", "Program 1", "Type", 8, "Width", 1920, "Height", 1080);
Reg.Set(@"FDExtSrvd\Objects\1", "Board", "Board1", "RegName", "Preview1", "FriendlyName", "Program 1", "Type", 4, "Width", 1920, "Height", 1080);
Reg.Set(@"FDExtSrvd\Objects\2", "Board", "Board1", "RegName", "In1", "FriendlyName", "SDI 1", "Type", 2, "Width", 1920, "Height", 1080);
Reg.Set(@"SLGPIServer\GPIs\ad-start", "Type", 1);
Reg.Set(@"SLGPIServer\GPIs\ad-stop", "Type", 1);
print("Board1 and the GPI signals ad-start, ad-stop are configured.");
